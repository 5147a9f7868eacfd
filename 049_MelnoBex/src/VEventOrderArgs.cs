using System;
namespace MelnoBex
{
    /// <summary>
    /// Delegate implicite Evenement de modification de la liste d'order d'un sshema.
    /// </summary>
    public delegate void EventHandlerOrder(object sender, EventOrderArgs e);
}
