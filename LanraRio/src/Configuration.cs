/*
 * Holds the user's display settings and keeps them in step with an IDataRepository: AFR, pressure
 * and temperature units, decimal separator, lambda calibration and the start-online flag.
 * Assigning DataRepository loads every stored value at once. That assignment must happen before
 * any Change method, because each change saves through that repository. A change toggles its
 * setting, saves, raises Changed and then raises the event for that setting, so general listeners
 * run before the specific ones.
 */
using System;
using CyraNor;

namespace LanraRio
{
    public class Configuration: CyraNor.Configuration
    {
        #region events
        /// <summary>
        /// Changed fires on every save; each per-setting event fires afterwards, and only from its
        /// own Change method.
        /// </summary>
        public event Action Changed;
        public event Action AfrUnitChanged;
        public event Action PressureUnitChanged;
        public event Action TemperatureUnitChanged;
        public event Action DecimalSeparatorChanged;
        public event Action LambdaCalibrationChanged;
        #endregion
        #region Start online location
        public Boolean StartOnlineLocationWhenAppStarts { get; set; }
        #endregion
        #region DataRepository
        IDataRepository dataRepository;
        public IDataRepository DataRepository
        {
            set
            {
                dataRepository = value;
                GetValuesFromDataRepository();
            }
        }
        #endregion

        #region Ids
        /// <summary>
        /// These strings are the storage keys for each setting, so renaming one leaves earlier
        /// saved values unread.
        /// </summary>
        public readonly string AfrUnitTypeId = "AfrUnitType";
        public readonly string PressureUnitTypeId = "PressureUnitType";
        public readonly string TemperatureUnitTypeId = "TemperatureUnitType";
        public readonly string DecimalSeparatorTypeId = "DecimalSeparatorType";
        public readonly string LambdaCalibrationAId = "LambdaCalibrationA";
        public readonly string LambdaCalibrationBId = "LambdaCalibrationB";
        public readonly string StartOnlineLocationWhenAppStartsId = "StartOnlineLocationWhenAppStarts";
        #endregion

        public Configuration()
        {
            // Created here so that loading from the repository can fall back to this calibration's
            // A and B when nothing is stored.
            LambdaCalibration = new LambdaCalibration();
        }

        private void GetValuesFromDataRepository()
        {
            dataRepository.GetConfigurationValues(this);
        }

        public void ChangeAfrUnitType()
        {
            // Toggles between the two AFR units. Any other value is left as it is but is still
            // saved and announced.
            if(AfrUnitType == AfrUnitType.Lambda)
            {
                AfrUnitType = AfrUnitType.AirFuelRatio;
            }
            else if(AfrUnitType == AfrUnitType.AirFuelRatio)
            {
                AfrUnitType = AfrUnitType.Lambda;
            }
            Save();
            if(AfrUnitChanged != null)
            {
                AfrUnitChanged();
            }
        }

        public void ChangePressureUnitType()
        {
            if(PressureUnitType == PressureUnitType.KPa)
            {
                PressureUnitType = PressureUnitType.PSI;
            }
            else if(PressureUnitType == PressureUnitType.PSI)
            {
                PressureUnitType = PressureUnitType.KPa;
            }
            Save();
            if(PressureUnitChanged != null)
            {
                PressureUnitChanged();
            }
        }

        public void ChangeTemperatureUnitType()
        {
            if(TemperatureUnitType == TemperatureUnitType.Celsius)
            {
                TemperatureUnitType = TemperatureUnitType.Fahrenheit;
            }
            else if(TemperatureUnitType == TemperatureUnitType.Fahrenheit)
            {
                TemperatureUnitType = TemperatureUnitType.Celsius;
            }
            Save();
            if(TemperatureUnitChanged != null)
            {
                TemperatureUnitChanged();
            }
        }

        public void ChangeDecimalSeparatorType()
        {
            if(DecimalSeparatorType == DecimalSeparatorType.Comma)
            {
                DecimalSeparatorType = DecimalSeparatorType.Dot;
            }
            else if(DecimalSeparatorType == DecimalSeparatorType.Dot)
            {
                DecimalSeparatorType = DecimalSeparatorType.Comma;
            }
            Save();
            if(DecimalSeparatorChanged != null)
            {
                DecimalSeparatorChanged();
            }
        }

        public void ChangeStartOnlineLocationWhenAppStarts()
        {
            // Raises only Changed, since this flag has no event of its own.
            StartOnlineLocationWhenAppStarts = !StartOnlineLocationWhenAppStarts;
            Save();
        }

        public void ChangeLambdaCalibration(LambdaCalibration lambdaCalibration)
        {
            // Nothing is saved or raised unless LambdaCalibration.Change returns true.
            if(LambdaCalibration.Change(lambdaCalibration))
            {
                Save();
                if(LambdaCalibrationChanged != null)
                {
                    LambdaCalibrationChanged();
                }
            }
        }

        private void Save()
        {
            // Every Change method routes through here, so a single toggle rewrites all setting
            // keys before Changed is raised.
            dataRepository.SaveConfigurationValues(this);
            FireChanged();
        }

        private void FireChanged()
        {
            if(Changed != null)
            {
                Changed();
            }
        }
    }
}
