/*
 * Carries the outcome of ValidateData; IsValid is set by the caller, not derived from the lists,
 * so a valid result can still hold warnings.
 */
using System.Collections.Generic;

namespace PrimeWrapper
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();

        public bool HasErrors => Errors.Count > 0;
        public bool HasWarnings => Warnings.Count > 0;

        public override string ToString()
        {
            var messages = new List<string>();
            
            if (IsValid)
                messages.Add("Valid");
            else
                messages.Add("Invalid");

            if (HasErrors)
                messages.Add($"{Errors.Count} error(s)");
            
            if (HasWarnings)
                messages.Add($"{Warnings.Count} warning(s)");

            // Two errors and one warning on a failed result print "Invalid, 2 error(s), 1
            // warning(s)".
            return string.Join(", ", messages);
        }
    }
}
