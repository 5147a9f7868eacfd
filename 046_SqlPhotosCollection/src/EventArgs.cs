/*
 * Carries string identifiers to event handlers: one type holds a single value, the other a
 * sequence number and a reference. Each field starts as an empty string, so a default-constructed
 * instance holds empty strings rather than null. The parameterized constructors overwrite the
 * fields with the values passed.
 */
namespace SqlPhotosCollection
{
    using System;

    public class EventArgsNewCritmod : EventArgs
    {
        public string No_Critmod = "";
        public EventArgsNewCritmod()
        {
        }
        public EventArgsNewCritmod(string No_Critmod) : this()
        {
            this.No_Critmod = No_Critmod;
        }
    }
    public class EventArgsSequencePhoto : EventArgs
    {
        public string No_SequencePhoto = "";
        public string No_Reference = "";

        public EventArgsSequencePhoto ()
	    {
	    }

        public EventArgsSequencePhoto(string No_SequencePhoto, string No_Reference)
        {
            this.No_SequencePhoto = No_SequencePhoto;
            this.No_Reference = No_Reference;
        }
        public EventArgsSequencePhoto(string No_SequencePhoto, string No_Reference, bool MultiPhoto) : this()
        {
            this.No_SequencePhoto = No_SequencePhoto;
            this.No_Reference = No_Reference;
        }
    }
}
