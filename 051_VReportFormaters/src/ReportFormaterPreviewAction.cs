/*
 * Describes one action offered to a preview: a name, an action type, a test delegate, and two
 * events through which a value is set or read. Values pass only through the event handlers; the
 * object keeps none itself.
 */
using System;

namespace VReport.Formaters
{
    public class ReportFormaterPreviewAction
    {
        public String Name = "";
        public TypeAction Action;
        public TestEventHandler TestMethod;
        public event ValueEventHandler SetValueEvent;
        public event ValueEventHandler GetValueEvent;

        public enum TypeAction
        {
            Integer,
            /// <summary>
            /// An alias: Numeric and Integer share the same value.
            /// </summary>
            Numeric = Integer
        }

        public delegate Boolean TestEventHandler();
        public delegate void ValueEventHandler(ReportFormaterPreviewAction Source, ValueEventArgs Args);

        /// <summary>
        ///  Classe indiquant à Preview les action a réaliser
        /// </summary>
        /// <param name="Name">Nom de l'action</param>
        /// <param name="Action">Action à réaliser</param>
        /// <param name="TestAction">Fonction permettant de tester si l'action a réalisée</param>
        public ReportFormaterPreviewAction(String Name,TypeAction Action,TestEventHandler TestAction)
        {
            this.Name = Name;
            this.Action = Action;
            TestMethod = TestAction;

        }

        

        public void SetValue(Object Value)
        {
            // With no subscriber, the value is simply dropped.
            if (SetValueEvent != null)
                SetValueEvent(this,new ValueEventArgs(Value)); 
        }

        public Object GetValue()
        {
            // Starts as null, so GetValue returns null when nothing is subscribed; with several
            // handlers, the last one to set Value wins.
            ValueEventArgs Arg = new ValueEventArgs(null); 

            if (GetValueEvent != null)
                GetValueEvent(this,Arg); 

            return Arg.Value; 
        }

         public class ValueEventArgs
        {
            public Object Value = 0;

            public ValueEventArgs(Object Value)
            {
                this.Value = Value; 
            }
        }

    }
}
