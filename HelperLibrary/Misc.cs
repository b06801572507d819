/*
 * Small unrelated helpers that share no state. AdvConvert reads loosely stored bools, EventArgs<T>
 * carries one value with an event, PException is a plain exception type with an optional inner
 * exception, PVersion orders major.minor versions, and PropertyInfoComparer sorts reflected
 * properties by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace HelperLibrary
{
    public static class AdvConvert
    {
        /// <summary>
        /// Reads bools as stored in the registry: numbers (non-zero is true), "true"/"false" and
        /// numeric strings. Null is false.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            if (value == null)
                return false;
            var str = value as string;
            // Strings are handled here because Convert.ToBoolean accepts only "true" or "false"
            // and throws on "1". For example, " 2 " trims to "2", is not a bool, and parses to 2,
            // so it gives true. "0" gives false, and "yes" fails both parses, so it gives false
            // rather than throwing.
            if (str != null)
            {
                str = str.Trim();
                bool b;
                if (bool.TryParse(str, out b))
                    return b;
                long l;
                return long.TryParse(str, out l) && l != 0;
            }
            // Numbers give true when non-zero. A value of a type that Convert cannot turn into a
            // bool throws.
            return Convert.ToBoolean(value);
        }
    }

    public class EventArgs<T> : EventArgs
    {
        public T Tag { get; set; }

        public EventArgs(T tag)
        {
            Tag = tag;
        }
    }

    [Serializable]
    public class PException : Exception
    {
        public PException(string message) : base(message)
        {
        }

        public PException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>A major.minor version, compared major first.</summary>
    public class PVersion : IComparable<PVersion>
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }

        public PVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>Parses "major.minor"; a missing minor is 0.</summary>
        public PVersion(string version)
        {
            var parts = (version ?? string.Empty).Split('.');
            // Only the first two parts are read, so "3.7.1" gives 3.7 and "3" gives 3.0. Null
            // becomes "", and Convert.ToInt32("") throws FormatException.
            Major = Convert.ToInt32(parts[0]);
            Minor = parts.Length > 1 ? Convert.ToInt32(parts[1]) : 0;
        }

        public int CompareTo(PVersion other)
        {
            // Minor counts only when the majors are equal, so 2.0 is greater than 1.9. A null
            // other throws.
            return Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);
        }

        public static bool operator >(PVersion a, PVersion b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <(PVersion a, PVersion b)
        {
            return a.CompareTo(b) < 0;
        }
    }

    /// <summary>Orders properties by name.</summary>
    public class PropertyInfoComparer : IComparer<PropertyInfo>
    {
        public int Compare(PropertyInfo x, PropertyInfo y)
        {
            // CompareOrdinal sorts a null name, or a null property, before any other name.
            return string.CompareOrdinal(x?.Name, y?.Name);
        }
    }

    /// <summary>The program's error-report holder; the tray only keeps and lists it.</summary>
    public class ReportError
    {
    }
}
