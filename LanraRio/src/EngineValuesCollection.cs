/*
 * Adds persisted alarm thresholds and user configuration to the status value collection, and
 * relays any value's alarm-state change through a single event. Assigning DataRepository loads
 * each value's alarm base value. Assigning Configuration applies it at once and again on every
 * Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyraNor;

namespace LanraRio
{
    public class EngineValuesCollection: StatusValuesCollection
	{
		#region event
		public event Action<StatusValueType> AlarmActiveChanged;
		#endregion

		#region dataRepository
		IDataRepository dataRepository;
		public IDataRepository DataRepository
		{
			set
			{
                dataRepository = value;
                GetAlarmValuesFromDataRepository();
			}
		}
		#endregion

		#region configuration
		Configuration configuration;
		public Configuration Configuration
		{
			// The value must not be null, since its Changed event is subscribed right away.
			set
			{
				// The handler moves from the previous configuration, so each change applies once.
				if (configuration != null) configuration.Changed -= HandleConfiguartionChanged;
				configuration = value;
				configuration.Changed += HandleConfiguartionChanged;
				SetUserConfiguration(configuration);
			}
		}

		void HandleConfiguartionChanged()
		{
			SetUserConfiguration(configuration);
		}
		#endregion

		public EngineValuesCollection()
        {
			// Only values present when this constructor body runs get the relay handler.
			foreach(StatusValueType statusValueType in StatusValues.Keys)
			{
                StatusValues[statusValueType].AlarmActiveChanged += HandleAlarmActiveChanged;
			}
		}

		void HandleAlarmActiveChanged(StatusValueType statusValueType)
		{
			if(AlarmActiveChanged != null)
			{
				AlarmActiveChanged(statusValueType);
			}
		}

		void GetAlarmValuesFromDataRepository()
		{
			foreach(StatusValueType statusValueType in StatusValues.Keys)
			{
				dataRepository.GetAlarmBaseValue(StatusValues[statusValueType]);
			}
		}

		public float GetBaseValueAlarm(StatusValueType statusValueType)
		{
			return this.StatusValues[statusValueType].AlarmBaseValue;
		}

		public void SaveValueAlarm(StatusValueType statusValueType, float alarmValue)
		{
			// Sets AlarmValue on the matching StatusValue, then has the repository persist that
			// value's alarm base value under its AlarmId.
			StatusValues[statusValueType].AlarmValue = alarmValue;
			dataRepository.SaveAlarmBaseValue(StatusValues[statusValueType]);
		}

        public List<StatusValue> GetValuesOrderedByLabel()
        {
            return StatusValues.Values.OrderBy(v => v.Label).ToList();
        }

        public StatusValue GetValueOrderedByLabel(int orderIndex)
        {
            // The whole collection is sorted on every call, and an index outside 0 to Count-1
            // throws ArgumentOutOfRangeException.
            return GetValuesOrderedByLabel()[orderIndex];
        }
	}
}
