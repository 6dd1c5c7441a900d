/*
 * Holds a pump's setup as channel values and turns them into SI quantities: inch lengths become
 * metres, and efficiencies given as fractions or percentages become factors. Rate_m3min and RPM
 * share one displaced-volume-per-revolution formula and undo each other. Pressure_bar and Power_hp
 * likewise undo each other, linking power, flow and pressure. CheckIfValid reports every failed
 * rule at once.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System;



namespace PumpControl.Models
{
    public class PumpData
    {
        public ChannelModel NumberOfPlungers { get; set; } = new ChannelModel();

        public ChannelModel PlungerDiameter { get; set; } = new ChannelModel();
        /// <summary>
        /// Lengths are read as inches, so 4 in becomes 0.1016 m.
        /// </summary>
        public double PlungerDiameter_m => PlungerDiameter.Value * in2m;

        public ChannelModel PlungerStroke { get; set; } = new ChannelModel();
        public double PlungerStroke_m => PlungerStroke.Value * in2m;

        public ChannelModel Ratio { get; set; } = new ChannelModel();

        public ChannelModel MaxPressure { get; set; } = new ChannelModel();

        public ChannelModel MaxRodload { get; set; } = new ChannelModel();

        public double MaxPressure_bar
        {
            get
            {
                // Unit is compared with each tf value in turn, and the first match picks the
                // scaling. Any unmatched unit returns -1, so callers must treat a negative result
                // as unknown.
                if (MaxPressure.Unit == dmak.tf.psi())
                    return MaxPressure.Value;
                else if (MaxPressure.Unit == dmak.tf.PSI())
                    return MaxPressure.Value * psi2bar;
                else if (MaxPressure.Unit == dmak.tf.klbf())
                    return MaxPressure.Value * kpsi2bar;
                else
                    return -1;
            }
        }


        public ChannelModel VolEfficiency { get; set; } = new ChannelModel();

        public double VolEfficiencyFactor
        {
            get
            {
                // Takes fractions or percentages, so 0.85 and 85 both give 0.85. Zero or negative
                // falls back to 1, which also keeps RPM from dividing by zero.
                if (VolEfficiency.Value <= 0)
                    return 1;
                else if (VolEfficiency.Value <= 1)
                    return VolEfficiency.Value;
                else
                    return VolEfficiency.Value / 100;
            }
        }



        public ChannelModel MechEfficiency { get; set; } = new ChannelModel();

        public double MechEfficiencyFactor
        {
            get
            {
                // Unlike VolEfficiencyFactor, a non-positive value gives 0 here rather than 1.
                if (MechEfficiency.Value <= 0)
                    return 0;
                else if (MechEfficiency.Value <= 1)
                    return MechEfficiency.Value;
                else
                    return MechEfficiency.Value / 100;
            }
        }



        public ChannelModel BrakeHorsePower { get; set; } = new ChannelModel();
        public double BrakeHorsePower_hp { get; set; } = 0;



        public bool IsValid { get; set; } = false;



        /// <summary>
        /// Left out of JSON so the summary string is not stored with the settings.
        /// </summary>
        [JsonIgnore]
        public string LogData => $"NumberOfPlungers: {this.NumberOfPlungers.Value}, PlungerDiameter: {this.PlungerDiameter.Value}, PlungerStroke: {this.PlungerStroke.Value}, Ratio: {this.Ratio.Value}, MaxPressure: {this.MaxPressure.Value}, MaxRodload: {this.MaxRodload.Value}, VolEfficiency: {this.VolEfficiency.Value}, MechEfficiency: {this.MechEfficiency.Value}, BrakeHorsePower: {this.BrakeHorsePower.Value}, IsValid: {this.IsValid}";



        /// <summary>
        /// Example: 3 plungers, 4 in diameter, 8 in stroke, ratio 4 and factor 1 give about
        /// 0.0012356 m³ per rpm, so 1000 rpm yields about 1.236 m³/min.
        /// </summary>
        public double Rate_m3min(double rpm)
        {
            if (Ratio.Value == 0)
                return 0;

            // Calculate volume [m^3/rpm]
            var volume = NumberOfPlungers.Value * Math.PI * Math.Pow(PlungerDiameter_m / 2, 2) * PlungerStroke_m * VolEfficiencyFactor / Ratio.Value;

            // Calculate flowrate
            var rate_m3min = rpm * volume;

            return rate_m3min;
        }



        public double RPM(double rate_m3min)
        {
            // Any zero here would make the volume zero and the division infinite, so 0 is returned
            // instead. With the example above, 1.236 m³/min maps back to about 1000 rpm.
            if (NumberOfPlungers.Value == 0 || PlungerDiameter_m == 0 || PlungerStroke_m == 0 || Ratio.Value == 0)
                return 0;

            // Calculate volume [m^3/rpm]
            var volume = NumberOfPlungers.Value * Math.PI * Math.Pow(PlungerDiameter_m / 2, 2) * PlungerStroke_m * VolEfficiencyFactor / Ratio.Value;

            // Calculate RPM
            var rpm = rate_m3min / volume;

            return rpm;
        }



        public double Pressure_bar(double power_hp, double rate_m3min)
        {
            if (rate_m3min == 0) return 0;

            // Watts equal pascals times m³/s, so the 60 converts m³/min and 100000 converts
            // pascals to bar. For example, 100 hp at 1 m³/min gives about 44.13 bar.
            var pressure_bar = ((power_hp * hp2W) * 60) / (rate_m3min * 100000);

            return pressure_bar;
        }



        public double Power_hp(double rate_m3min, double pressure_bar)
        {
            // The divisor is a nonzero constant, so no guard is needed. For example, 44.13 bar at
            // 1 m³/min gives about 100 hp.
            var power_hp = (pressure_bar * rate_m3min * 100000) / (60 * hp2W); // return value in hp

            return power_hp;
        }



        /// <summary>
        /// Rules test the raw Values without unit conversion, and each failing group adds one
        /// message. errors is always a new list, empty when true is returned, and IsValid is not
        /// set here.
        /// </summary>
        public bool CheckIfValid(out List<string> errors)
        {
            bool isValid_ = true;
            errors = new List<string>();

            if (NumberOfPlungers.Value <= 0 || PlungerDiameter.Value <= 0 || PlungerStroke.Value <= 0 || Ratio.Value <= 0)
            {
                isValid_ = false;
                errors.Add("All geometric values must be a positive number.");
            }

            if (MaxPressure.Value <= 0)
            {
                isValid_ = false;
                errors.Add("Maximum pressure must be a positive number.");
            }


            if (MechEfficiency.Value <= 0 || VolEfficiency.Value <= 0)
            {
                isValid_ = false;
                errors.Add("Mechanical and volumetric efficiencies are calculated using: MechanicalEfficiency = BrakeHorsePower / HydraulicHorsePower and VolumetricEfficiency = ActualFlowRate / TheoreticalFlowRate. Invalid values encountered trying to calculate MechEfficiency and VolEfficiency.");
            }

            return isValid_;
        }


        // CONSTANTS

        // Convert unit of length from in to m
        private static double in2m = 0.0254;
        // Convert unit of power from hp to W
        private static double hp2W = 735.498;
        // Convert unit of pressure from psi to bar
        private static double psi2bar = 0.06894757;
        private static double kpsi2bar = 68.94757;
    }
}
