using System;
using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>
    /// The rights a user holds, as a mask indexed by CSTRights value. Profiles store it as text:
    /// one character a right, 'Y' where it is held ("*": all rights).
    /// </summary>
    public class Rights
    {
        /// <summary>
        /// Length of the mask that profiles store.
        /// </summary>
        public const int MaskLength = 255;

        readonly bool[] _Mask = new bool[MaskLength];

        /// <summary>
        /// All rights, or none but Right_OK, which every user holds.
        /// </summary>
        public Rights(bool allRights)
        {
            for (int i = 0; i < MaskLength; i++)
                _Mask[i] = allRights;
            _Mask[(int)CSTRights.Right_OK] = true;
        }

        /// <summary>
        /// Only Right_OK and the rights given.
        /// </summary>
        public Rights(params CSTRights[] rights) : this(false)
        {
            foreach (var right in rights)
                Add(right);
        }

        /// <summary>
        /// Whether the right is held; setting grants or withdraws it.
        /// </summary>
        public bool this[CSTRights right]
        {
            get { return _Mask[(int)right]; }
            set { _Mask[(int)right] = value; }
        }

        /// <summary>
        /// Grants a right.
        /// </summary>
        public void Add(CSTRights right)
        {
            _Mask[(int)right] = true;
        }

        /// <summary>
        /// The rights held, in CSTRights order.
        /// </summary>
        public CSTRights[] GetActifRights()
        {
            var result = new List<CSTRights>();
            foreach (CSTRights right in Enum.GetValues(typeof(CSTRights)))
                if ((int)right < MaskLength && _Mask[(int)right] && !result.Contains(right))
                    result.Add(right);
            return result.ToArray();
        }

        /// <summary>
        /// The mask as profiles store it: MaskLength characters, 'Y' held, '-' not held.
        /// </summary>
        public string SaveToString()
        {
            var chars = new char[MaskLength];
            for (int i = 0; i < MaskLength; i++)
                chars[i] = _Mask[i] ? 'Y' : '-';
            return new string(chars);
        }

        /// <summary>
        /// Rights read from a stored mask: "*" gives all rights; the positions the text does not
        /// reach take defaultRight.
        /// </summary>
        public static Rights FromString(string mask, bool defaultRight = false)
        {
            if (mask == "*")
                return new Rights(true);
            var rights = new Rights(false);
            mask = mask ?? "";
            for (int i = 0; i < MaskLength; i++)
                rights._Mask[i] = i < mask.Length ? mask[i] == 'Y' : defaultRight;
            rights._Mask[(int)CSTRights.Right_OK] = true;
            return rights;
        }

        /// <summary>
        /// A stored mask with the rights given set to the value; "*" (all rights) is left as it
        /// is. The mask is first lengthened to MaskLength with '-'.
        /// </summary>
        public static string ChangeStringRight(string mask, bool value, params CSTRights[] rights)
        {
            if (mask == "*")
                return mask;
            char[] chars = (mask ?? "").PadRight(MaskLength, '-').ToCharArray();
            foreach (var right in rights)
                chars[(int)right] = value ? 'Y' : '-';
            return new string(chars);
        }

        public bool Contains(CSTRights right)
        {
            return _Mask[(int)right];
        }

        /// <summary>
        /// True when no right is asked, or when one of those asked is held.
        /// </summary>
        public bool ContainsAtLeastOne(params CSTRights[] rights)
        {
            if (rights.Length == 0)
                return true;
            return Array.Exists(rights, Contains);
        }

        /// <summary>
        /// True when all the rights of one of the sets are held.
        /// </summary>
        public bool Contains(CSTRights[][] rightSets)
        {
            return Array.Exists(rightSets, ContainsAll);
        }

        public bool ContainsAll(params CSTRights[] rights)
        {
            return Array.TrueForAll(rights, Contains);
        }
    }
}
