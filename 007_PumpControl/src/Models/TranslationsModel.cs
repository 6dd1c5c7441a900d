/*
 * Holds an identifier and three names, and either picks one of the names or joins them into one
 * label. GetName compares the requested language with three values returned by na.tf and falls
 * back to NameUS when nothing matches or the chosen name is empty. GetNameUser places each
 * non-empty name between values returned by na.tf and adds the suffix after each name when one is
 * given.
 */
namespace PumpControl.Models;

public class TranslationsModel
{
    public string ID { get; set; }
    public string NameUS { get; set; }
    public string NameDE { get; set; }
    public string NameRU { get; set; }
    public TranslationsModel(string id, string nameUS, string nameDE, string nameRU)
    {
        this.ID = id;
        this.NameUS = nameUS;
        this.NameDE = nameDE;
        this.NameRU = nameRU;
    }
    
    public string GetName(string language)
    {
        // The arms are tested in order and the first equal one wins; an unmatched language yields
        // NameUS.
        string returnString = language switch
        {
            _ when language == na.tf.l() => NameUS,
            _ when language == na.tf.gx() => NameDE,
            _ when language == na.tf.gY() => NameRU,
            _ => NameUS
        };
        // A matched but null or empty name also falls back to NameUS, which may itself be empty.
        if(String.IsNullOrEmpty(returnString))
            return NameUS;
        return returnString;
    }

    public string GetNameUser(int suffix = -1)
    {
        // -1 is the default and means no suffix; any other value, including other negatives, is
        // appended after every name.
        if (suffix == -1)
        {
            // NameUS is always included, even when empty, while the other names are added only
            // when non-empty.
            string returnString = na.tf.bq() + NameUS + na.tf.bR();
            if (!String.IsNullOrEmpty(NameDE))
                returnString = returnString + na.tf.gy() + NameDE + na.tf.bR();
            if (!String.IsNullOrEmpty(NameRU))
                returnString = returnString + na.tf.gZ() + NameRU + na.tf.bR();

            return returnString;
        }
        else
        {
            string returnString = $"{na.tf.bq()}{NameUS}{na.tf.bv()}{suffix}{na.tf.bR()}";
            if (!String.IsNullOrEmpty(NameDE))
                returnString = returnString + $"{na.tf.gy()}{NameDE}{na.tf.bv()}{suffix}{na.tf.bR()}";
            if (!String.IsNullOrEmpty(NameRU))
                returnString = returnString + $"{na.tf.gZ()}{NameRU}{na.tf.bv()}{suffix}{na.tf.bR()}";

            return returnString;
        }
    }
}
