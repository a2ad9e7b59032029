/*
 * Turns raw ADC counts into lambda and temperature values in two stages. A linear formula maps the
 * count to a voltage and then to a current or a resistance. That intermediate value is then looked
 * up in a fixed nine-row table by piecewise linear interpolation. The constructor fills both
 * tables once, and they are only read afterwards. TwoPoints picks the neighbouring rows that
 * bracket the input, and LinePassingThroughTwoPointsEquation evaluates the straight line through
 * them.
 */
namespace CyraNor
{
    public class CJ125Calculator
    {
        /// <summary>
        /// Rows of {current, lambda}. TwoPoints relies on the first column rising from row to row.
        /// </summary>
        float[,] CurrentLambdaConvertData;
        /// <summary>
        /// Rows of {resistance, temperature}. The resistance column rises while the temperature
        /// falls, and the lookup only needs the first column to rise.
        /// </summary>
        float[,] ResistanceTemperatureConvertData;

        public CJ125Calculator()
        {
            InitCurrentLambdaConvertData();
            InitResistanceTemperatureConvertData();
        }

        void InitCurrentLambdaConvertData()
        {
            CurrentLambdaConvertData = new float[,] { 
                { -1.85f, 0.700f }, 
                { -1.08f, 0.800f }, 
                { -0.76f, 0.850f }, 
                { -0.47f, 0.900f }, 
                { -0.00f, 1.009f }, 
                { 0.34f, 1.180f }, 
                { 0.68f, 1.430f }, 
                { 0.95f, 1.700f }, 
                { 1.40f, 2.420f } 
            };
        }

        void InitResistanceTemperatureConvertData()
        {
            ResistanceTemperatureConvertData = new float[,] { 
                { 39,1000 }, 
                { 41,950 }, 
                { 46,900 }, 
                { 51,850 }, 
                { 62,800 }, 
                { 80,750 }, 
                { 110,700 }, 
                { 170,650 }, 
                { 280,600 } 
            };
        }

        public float CalculateTemperature(short ur_adc)
        {
            // A raw reading of exactly 4095 returns 0 without any lookup, and CalculateLambda does
            // the same.
            if (ur_adc == 4095)
                return 0;

            return ApproximateTemperature(CalculateResistance(ur_adc));
        }

        float CalculateResistance(short ur_adc)
        {
            // Example: ur_adc 100 gives 6.6 * 100 / 1023 ≈ 0.6452 V, and (0.6452 - 0.2941) /
            // 0.00775 ≈ 45.3, which ApproximateTemperature maps to about 907.
            return (CalculateVoltageFromADC_V(ur_adc) - 0.29411766f) / 0.00775f;
        }

        public float ApproximateTemperature(float resistance)
        {
            // Example: resistance 100 falls between rows 80 and 110, so the result is 750 + (700 -
            // 750) * (100 - 80) / 30 ≈ 716.7.
            return LinePassingThroughTwoPointsEquation(resistance, new TwoPoints(resistance, ResistanceTemperatureConvertData));
        }

        public float CalculateLambda(short ua_adc)
        {
            if (ua_adc == 4095)
                return 0;

            return ApproximateLambda(CalculateLambdaCurrent_mA(ua_adc));
        }

        public float ApproximateLambda(float current)
        {
            // Example: current 0.17 lies between rows 0.00 and 0.34, giving 1.009 + 0.171 * 0.17 /
            // 0.34 ≈ 1.095.
            return LinePassingThroughTwoPointsEquation(current, new TwoPoints(current, CurrentLambdaConvertData));
        }

        float LinePassingThroughTwoPointsEquation(float x, TwoPoints twoPoints)
        {
            // Inputs outside the table's first column are extrapolated along the first or the last
            // segment, not clamped.
            return (twoPoints.Y2 - twoPoints.Y1) * (x - twoPoints.X1)/(twoPoints.X2 - twoPoints.X1) + twoPoints.Y1;
        }

        float CalculateLambdaCurrent_mA(short ua_adc)
        {
            // Example: ua_adc 200 gives about 1.2903 V, so 1.2903 / 1052.3 * 1000 ≈ 1.226, which
            // falls between rows 0.95 and 1.40 and yields lambda ≈ 2.14.
            return (CalculateVoltageFromADC_V(ua_adc) / 1052.3f) * 1000;
        }

        public float CalculateVoltageFromADC_V(short adc)
        {
            // 6.6f * adc is already a float, so the division is not integer division. A count of
            // 1023 gives 6.6.
            return 6.6f * adc / 1023;
        }

        class TwoPoints
        {
            float[,] data;
            int dataIndex;

            public TwoPoints(float dataValue, float[,] data)
            {
                this.data = data;

                dataIndex = GetDataIndex(dataValue);
            }

            public float X1
            {
                get
                {
                    return data[dataIndex - 1, 0];
                }
            }

            public float Y1
            {
                get
                {
                    return data[dataIndex - 1, 1];
                }
            }

            public float X2
            {
                get
                {
                    return data[dataIndex, 0];
                }
            }

            public float Y2
            {
                get
                {
                    return data[dataIndex, 1];
                }
            }

            /// <summary>
            /// Returns the index of the upper bracketing row, which is never below 1, so dataIndex
            /// - 1 stays valid. data.Length / 2 is the row count because each row has two columns.
            /// Values at or below the first x use rows 0 and 1, and values above the last x use the
            /// last two rows.
            /// </summary>
            int GetDataIndex(float dataValue)
            {
                for (int i = 0; i < data.Length / 2; i++)
                {
                    if (dataValue <= data[i, 0])
                    {
                        if (i == 0)
                            return 1;
                        else
                            return i;
                    }
                }
                return (data.Length / 2) - 1;
            }
        }
    }
}
