/*
 * Holds a pair of calibration floats with fixed defaults, formats both with the decimal separator
 * from the given configuration, and can take over another instance's pair while reporting whether
 * anything changed.
 */
using System.Globalization;

namespace CyraNor {
    public class LambdaCalibration {
        public float A { get; set; }
        public float B { get; set; }

        public LambdaCalibration() {
            A = 0.023478f;
            B = 9.0f;
        }
        public string GetValueFormatted(Configuration configuration) {
			NumberFormatInfo numberFormatInfo=new NumberFormatInfo();
			numberFormatInfo.NumberDecimalSeparator = configuration.DecimalSeparator.Value;

            return string.Format("A = {0}  B = {1}", A.ToString(numberFormatInfo), B.ToString(numberFormatInfo));
        }
        /// <summary>
        /// Returns true only when at least one of the two values differs, so a caller can tell
        /// whether an update happened; when both are equal this instance is left untouched and
        /// false is returned.
        /// </summary>
        public bool Change(LambdaCalibration lambdaCalibration) {
            if (A != lambdaCalibration.A || B != lambdaCalibration.B) {
                A = lambdaCalibration.A;
                B = lambdaCalibration.B;
                return true;
            } else return false;
        }
    }
}
