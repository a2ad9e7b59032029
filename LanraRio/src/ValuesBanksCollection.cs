/*
 * Manages eight value banks plus an optional selected bank, persists each through an
 * IDataRepository and raises Changed after every edit. Assigning DataRepository loads each bank's
 * type and then the stored selection. Public methods take a bank index, where -1
 * (OneAndOnlyBankIndex) means the selected bank rather than an array slot.
 */
using System;
using CyraNor;

namespace LanraRio
{
    public class ValuesBanksCollection
    {
        #region Bank one and only
        public ValueBank OneAndOnlyBank { get; set; }
        #endregion

        #region event
        public event Action Changed;
        #endregion

        #region DataRepository
        IDataRepository dataRepository;
        public IDataRepository DataRepository
        {
            set
            {
                dataRepository = value;
                GetBanksValuesTypesFromDataRepository();
            }
        }
        #endregion

        const int ValuesCount = 8;
        public ValueBank[] Banks;

		/// <summary>
		/// -1 is the bank index that addresses the selected bank, and -1 is also the stored value
		/// for no selection.
		/// </summary>
		public int OneAndOnlyBankIndex = -1;
		public int EmptyOneAndOnlyBankValue = -1;

		public ValuesBanksCollection()
        {
            Banks = new ValueBank[ValuesCount];
			for (int i = 0; i < ValuesCount; i++)
			{
				Banks[i] = new ValueBank(i);
			}
            OneAndOnlyBank = null;
        }

		private void GetBanksValuesTypesFromDataRepository()
		{
			for (int i = 0; i < ValuesCount; i++)
			{
				dataRepository.GetBankValueType(Banks[i]);
			}
			// The banks already exist from the constructor, so the stored selection can point at
			// one of them.
			dataRepository.GetOneAndOnlyBank(this);
		}

        public string OneAndOnlyBankId
        {
            get
            {
                return "BankOneAndOnly";
            }
        }

        /// <summary>
        /// The stored form of the selection: 3 picks Banks[3] and -1 clears it, while other values
        /// outside 0 to 7 throw IndexOutOfRangeException.
        /// </summary>
        public int OneAndOnlyBankValue
        {
            get
            {
                if(OneAndOnlyBank != null)
                {
                    return OneAndOnlyBank.Index;
                }
                return EmptyOneAndOnlyBankValue;
            }

            set
            {
                if(value != EmptyOneAndOnlyBankValue)
                {
                    OneAndOnlyBank = Banks[value];
                }
                else
                {
                    OneAndOnlyBank = null;
                }
            }
        }

		private void SaveBankValue(ValueBank valueBank)
		{
			dataRepository.SaveBankValueType(valueBank);
		}

		private ValueBank GetValueBank(int bankIndex)
		{
            // The selected bank is the same object as its array entry, so editing index -1 changes
            // that array bank and saves it under its own BankId.
            return bankIndex == OneAndOnlyBankIndex ? OneAndOnlyBank : Banks[bankIndex];
		}

		public void SetEmpty(int bankIndex)
		{
            ValueBank bank = GetValueBank(bankIndex);

			bank.SetEmpty();
			SaveBankValue(bank);
			FireChanged();
		}

		public bool IsEmpty(int bankIndex)
		{
            return GetValueBank(bankIndex).Empty;
		}

		public StatusValueType GetValueType(int bankIndex)
		{
			return GetValueBank(bankIndex).ValueType;
		}

		public void SetValueType(int bankIndex, StatusValueType statusValueType)
		{
            ValueBank bank = GetValueBank(bankIndex);

			bank.SetValueType(statusValueType);
			SaveBankValue(bank);
			FireChanged();
		}

        /// <summary>
        /// Passing -1 clears the selection, and any other index selects that bank in place of the
        /// previous one. The new state is saved before Changed is raised.
        /// </summary>
        public void ChangeOneAndOnlySelection(int bankIndex)
        {
			if (bankIndex == OneAndOnlyBankIndex)
			{
				SetEmptyOneAndOnlyBank();
			}
			else
			{
				SetAsOneAndOnlyBank(bankIndex);
			}
			FireChanged();
        }

        private void SetAsOneAndOnlyBank(int bankIndex)
        {
            OneAndOnlyBank = GetValueBank(bankIndex);
            dataRepository.SaveOneAndOnlyBank(this);
        }

        private void SetEmptyOneAndOnlyBank()
        {
            OneAndOnlyBank = null;
            dataRepository.SaveOneAndOnlyBank(this);
        }

		public bool IsOneAndOnlyBankSelected
		{
			get
			{
                return (OneAndOnlyBank != null);
			}
		}

        private void FireChanged()
        {
            if (Changed != null)
			{
				Changed();
			}
        }
    }
}
