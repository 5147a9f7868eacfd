using System;

namespace IOLicence
{
    /// <summary>
    /// The rights a user holds, as a mask indexed by CSTRights value.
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
