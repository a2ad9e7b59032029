/*
 * One display slot that either shows a StatusValueType or is empty, with an int key form for
 * storage in which -1 means empty.
 */
using System;
using CyraNor;

namespace LanraRio
{
	public class ValueBank
    {
        #region ValueType
        public int GetValueTypeKey()
        {
            return Empty ? EmptyValue : (int)ValueType;
        }

        /// <summary>
        /// The inverse of GetValueTypeKey: -1 empties the bank, and any other int is cast to
        /// StatusValueType.
        /// </summary>
        public void SetValueTypeKey(int valueType)
        {
            if(valueType == EmptyValue)
            {
                SetEmpty();
            }
            else
            {
				SetValueType((StatusValueType)valueType);
            }
        }
        #endregion

        #region Index
        public int Index { get; set; }
        #endregion

        #region Empty
        public bool Empty { get; set; }
        #endregion

        public  const int EmptyValue = -1;

        public StatusValueType ValueType { get; set; }
	
        public ValueBank(int index)
		{
			Index = index;
            Empty = false;
            // By default, bank i shows the status value type whose int value is i.
            ValueType = (StatusValueType)index;
		}

        public void SetValueType(StatusValueType statusValueType)
        {
            ValueType = statusValueType;
            Empty = false;
        }

		public void SetEmpty()
		{
			// ValueType is kept, but GetValueTypeKey reports -1 while the bank is empty.
			Empty = true;
		}

		public string BankId
		{
			get
			{
				// For example, index 3 gives Bank3.
				return "Bank" + Index.ToString();
			}
		}

	}
}
