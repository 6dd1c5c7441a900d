/*
 * Adds Factor and Offset values to the base channel model, and each one reports changes through
 * the base OnPropertyChanged.
 */
namespace PumpControl.Models
{
    public class ChannelModelExtended : ChannelModel
    {
        private double factor;

        public double Factor
        {
            get { return factor; }
            set
            {
                // The exact equality check skips the notification when the same value is assigned
                // again.
                if (value == factor)
                    return;
                factor = value;
                OnPropertyChanged(nameof(Factor));
            }
        }

        private double offset;

        public double Offset
        {
            get { return offset; }
            set
            {
                if (value == offset)
                    return;
                offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }
    }
}
