using System;

namespace CyraNor {
	public class DataTableAxis {

        public int SectionsCount { get; set; }
		public StatusValue StatusValue { get; set; }

		public void SetValue(StatusValue currentValue) {
			StatusValue.BaseValue = currentValue.BaseValue;
			CalculateSectionIndex();
		}


        private int sectionIndex;
		public int SectionIndex {
			get { return sectionIndex; }
		}
		private void CalculateSectionIndex() {
            // Example: a range of 20 to 100 split into 4 sections gives a length of 20, so 60 falls
            // in section 2.
            sectionIndex = (int)Math.Floor(((StatusValue.Value - StatusValue.MinimumValue) / SectionLength));
			// The maximum value lands exactly at index SectionsCount, so it is folded into the
			// last section.
			if (sectionIndex == SectionsCount) sectionIndex--;

		}
		
		public float SectionLength {
			get {
				return (StatusValue.MaximumValue - StatusValue.MinimumValue) / SectionsCount;
			}
		}
	}
}
