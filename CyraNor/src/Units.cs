/*
 * Builds, once for each enum type T, a static list that pairs each enum value with the
 * MeasurementSystemType of the same position, and looks entries up by value or by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyraNor {
    public class Units<T> {
        static List<Unit<T>> list;

        static Units() {
            // Because this runs in the static constructor, a non-enum T fails on the first use of
            // Units<T>, wrapped in a TypeInitializationException.
            if (!typeof(T).IsEnum) throw new Exception("Units generic type must be an Enum");
            InitializeList();
        }

        private static void InitializeList() {
            list = new List<Unit<T>>();
            int position = 0;
            // Enum.GetValues orders the values by their binary value, so the n-th one in that
            // order maps to the MeasurementSystemType whose numeric value is n.
            foreach (object item in Enum.GetValues(typeof(T))) {
                list.Add(new Unit<T>((T)item, (MeasurementSystemType)position));
                position++;
            }
        }

        public static IEnumerable<Unit<T>> List {
            get {
                return list;
            }
        }

        public static Unit<T> Get(T t) {
            // Returns the default of Unit<T> when no entry matches.
            return list.FirstOrDefault(u => u.Type.Equals(t));
        }
        public static Unit<T> Get(int enumPosition) {
            // An out-of-range position throws ArgumentOutOfRangeException.
            return list[enumPosition];
        }
    }
}
