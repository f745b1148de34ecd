using System;
using System.Linq;

namespace Calrerix.Studio
{
    /// <summary>
    /// A package version as the update feed gives it ("1.2.0", "1.2.0-beta.2"), compared in
    /// semantic-version order: the numeric parts one by one (missing parts count as 0), then a
    /// release above any of its prereleases, then the prerelease labels dot part by dot part
    /// (numbers by value and below words, words without regard to case, fewer parts first).
    /// Build metadata after '+' takes no part in the order.
    /// </summary>
    public class VersionEx : IComparable<VersionEx>
    {
        private readonly int[] _numbers;
        private readonly string[] _prerelease;

        /// <summary>
        /// Reads a full version; a prerelease label follows the first '-' before any build metadata.
        /// </summary>
        /// <exception cref="FormatException">A numeric part is not a number.</exception>
        public VersionEx(string version)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            version = WithoutMetadata(version);
            string prerelease = null;
            int dash = version.IndexOf('-');
            if (dash >= 0)
            {
                prerelease = version.Substring(dash + 1);
                version = version.Substring(0, dash);
            }
            _numbers = ParseNumbers(version);
            _prerelease = SplitPrerelease(prerelease);
        }

        /// <summary>
        /// Reads a version whose prerelease label (null or empty for a release) is given apart.
        /// </summary>
        /// <exception cref="FormatException">A numeric part is not a number.</exception>
        public VersionEx(string version, string prerelease)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            _numbers = ParseNumbers(WithoutMetadata(version));
            _prerelease = SplitPrerelease(prerelease == null ? null : WithoutMetadata(prerelease));
        }

        /// <summary>
        /// Positive when this version is above the other, negative when below, 0 when equal.
        /// </summary>
        public int CompareTo(VersionEx other)
        {
            if (other == null)
                return 1;

            int count = Math.Max(_numbers.Length, other._numbers.Length);
            for (int i = 0; i < count; i++)
            {
                int result = GetNumber(i).CompareTo(other.GetNumber(i));
                if (result != 0)
                    return result;
            }

            // a release is above its prereleases
            if (_prerelease.Length == 0 || other._prerelease.Length == 0)
                return other._prerelease.Length.CompareTo(_prerelease.Length);

            count = Math.Min(_prerelease.Length, other._prerelease.Length);
            for (int i = 0; i < count; i++)
            {
                int result = ComparePrereleasePart(_prerelease[i], other._prerelease[i]);
                if (result != 0)
                    return result;
            }
            return _prerelease.Length.CompareTo(other._prerelease.Length);
        }

        private int GetNumber(int index)
        {
            return index < _numbers.Length ? _numbers[index] : 0;
        }

        private static int ComparePrereleasePart(string part, string otherPart)
        {
            int number, otherNumber;
            bool isNumber = int.TryParse(part, out number);
            bool otherIsNumber = int.TryParse(otherPart, out otherNumber);

            if (isNumber && otherIsNumber)
                return number.CompareTo(otherNumber);
            if (isNumber != otherIsNumber)
                return isNumber ? -1 : 1;
            return Math.Sign(string.Compare(part, otherPart, StringComparison.OrdinalIgnoreCase));
        }

        private static string WithoutMetadata(string version)
        {
            int plus = version.IndexOf('+');
            return plus >= 0 ? version.Substring(0, plus) : version;
        }

        private static int[] ParseNumbers(string version)
        {
            return version.Trim().Split('.').Select(int.Parse).ToArray();
        }

        private static string[] SplitPrerelease(string prerelease)
        {
            return string.IsNullOrEmpty(prerelease) ? new string[0] : prerelease.Split('.');
        }
    }
}
