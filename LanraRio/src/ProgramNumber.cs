/*
 * Holds a major.minor number and prints the minor padded to two digits (3 and 5 give "3.05"); it
 * compares numbers by major first, then by minor.
 */
using System;
using CyraNor;

namespace LanraRio
{
	public class ProgramNumber
	{
		public int Major;
		public int Minor;

		public ProgramNumber()
		{
		}

		public ProgramNumber(int major, int minor)
		{
			this.Major = major;
			this.Minor = minor;
		}

		public override string ToString()
		{
			return String.Format("{0}.{1}", Major.ToString(), Minor.ToString("D2"));
		}

		public bool IsEqual(ProgramNumber programNumber)
		{
			return this.Major == programNumber.Major && this.Minor == programNumber.Minor;
		}

		/// <summary>
		/// Example: 2.10 is less than 3.01 because 2 &lt; 3, while 3.05 against 3.10 falls to the
		/// minor test, where 5 &lt; 10.
		/// </summary>
		public bool IsLessThan(ProgramNumber programNumber)
		{
			if (this.Major < programNumber.Major)
			{
				return true;
			}
			else
			{
				return (this.Major == programNumber.Major && this.Minor < programNumber.Minor);
			}
		}

		public void SetDisconnectedValues()
		{
			this.Major = 0;
			this.Minor = 0;
		}
	}
}
