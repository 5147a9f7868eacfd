namespace RepMetier
{
    /// <summary>
    /// Instruction qu'une table écrit (see TClassTable.ConstructionWrite). The other names the
    /// business tables use stand for one of them: Write, Metier, MetierUI and AUTO are Normal;
    /// SelectWrite and INSERT_WITH_ID_FROM_TABLE_WITH_COND_AND_UPDATE (link rows, without an id
    /// of their own: found by their link columns) are Lien; Manual and INSERT_WITH_ID_REPLACE
    /// are Manuel (the table makes its instruction in OnCreateInstructionForManual). NotWrite
    /// writes nothing.
    /// </summary>
    public enum TypeInsWrite
    {
        Normal = 0,
        InsertToUpdate = 1,
        ForceNoInterne = 2,
        InsertOnly = 3,
        Lien = 4,
        Manuel = 5,
        NotWrite = 6,

        Write = Normal,
        Metier = Normal,
        MetierUI = Normal,
        AUTO = Normal,
        SelectWrite = Lien,
        Manual = Manuel,
        INSERT_WITH_ID_REPLACE = Manuel,
        INSERT_WITH_ID_FROM_TABLE_WITH_COND_AND_UPDATE = Lien
    }
}
