/*
 * A Browse variant whose DoitOnTrier always answers true.
 */
using System;

namespace Browse
{
    public class BrowseForceTri : Browse
    {
        public override Boolean DoitOnTrier()
        {
            return true;
        }
    }
}
