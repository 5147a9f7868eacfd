/*
 * Adds four character varying(256) columns to pays for telephone and fax validation regular
 * expressions. Only when the business context reports IsTLR does it then fill them for a fixed set
 * of pays rows. Each block builds an InsUpdateMagic that sets the four columns on the row with the
 * given key and passes it to SendToReplicateur right away, one call per row. The values are not
 * written by a direct SQL statement in this file.
 */
using System;
using System.Data.Common;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class pays_6_07 : ConversionTable
  {
    protected override string Table
    {
      get { return "pays"; }
    }

    protected override decimal Version
    {
      // Decimal division gives 6.0804.
      get { return (decimal)60804 / 10000; }
    }

    public override bool DoDelayed()
    {
      return false;
    }


    protected override bool DoTransaction()
    {
      return false;
    }

    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
    {
    }

    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
    {
      Progress.Todo = 1;
      // The columns are created before the updates below, which write into them.
      SQLCreateColumn("pays", "regextel1", "character varying(256)", null, false, true);
      SQLCreateColumn("pays", "regextel2", "character varying(256)", null, false, true);
      SQLCreateColumn("pays", "regexatel1", "character varying(256)", null, false, true);
      SQLCreateColumn("pays", "regexafax", "character varying(256)", null, false, true);

      var ct = GetContexteMetier(ConversionTraitment);
      // Only IsTLR contexts get these patterns; elsewhere the new columns stay as SQLCreateColumn
      // created them.
      if (ct.IsTLR)
      {
        // Each pattern is anchored with ^ and $ and accepts a leading 0, the + form or the 00 form
        // of the dialling code, then a fixed count of digits. For example, 0612345678 matches
        // regextel1 because 6 is in [67] and eight digits follow.
        var sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+33|0033)[67][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+33|0033)[12345789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+33|0033)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+33|0033)[1-9][0-9]{8})$")
        }, 0x1DC000);
        // Each update is sent on its own as soon as it is built; sql is then reused for the next
        // row.
        ct.SendToReplicateur(sql);

        // regextel2, regexatel1 and regexafax here accept any nine digits after the prefix, with
        // no limit on the first digit.
        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+32|0032)[4][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+32|0032)[0-9]{9})$"),
          new Field("regexatel1", "^((0|\\+32|0032)[0-9]{9})$"),
          new Field("regexafax", "^((0|\\+32|0032)[0-9]{9})$")
        }, 0x50000);
        ct.SendToReplicateur(sql);

        // These four patterns all require a [1-9] digit followed by ten more digits, instead of
        // the eight used elsewhere.
        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+49|0049)[1-9][0-9]{10})$"),
          new Field("regextel2", "^((0|\\+49|0049)[1-9][0-9]{10})$"),
          new Field("regexatel1", "^((0|\\+49|0049)[1-9][0-9]{10})$"),
          new Field("regexafax", "^((0|\\+49|0049)[1-9][0-9]{10})$")
        }, 0x14000);
        ct.SendToReplicateur(sql);

        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+41|0041)[7][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+41|0041)[1-9][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+41|0041)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+41|0041)[1-9][0-9]{8})$")
        }, 0x378000);
        ct.SendToReplicateur(sql);

        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+40|0040)[7][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+40|0040)[1-9][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+40|0040)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+40|0040)[1-9][0-9]{8})$")
        }, 0x31C000);
        ct.SendToReplicateur(sql);

        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+44|0044)[7][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+44|0044)[1-9][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+44|0044)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+44|0044)[1-9][0-9]{8})$")
        }, 0x320000);
        ct.SendToReplicateur(sql);

        // Three-digit dialling codes use a five-character 00 form, such as 00596, beside the +
        // form.
        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+596|00596)[67][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+596|00596)[12345789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+596|00596)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+596|00596)[1-9][0-9]{8})$")
        }, 0x54066);
        ct.SendToReplicateur(sql);

        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+590|00590)[67][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+590|00590)[12345789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+590|00590)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+590|00590)[1-9][0-9]{8})$")
        }, 0x58066);
        ct.SendToReplicateur(sql);

        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+594|00594)[67][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+594|00594)[12345789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+594|00594)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+594|00594)[1-9][0-9]{8})$")
        }, 0x5C066);
        ct.SendToReplicateur(sql);

        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+262|00262)[67][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+262|00262)[12345789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+262|00262)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+262|00262)[1-9][0-9]{8})$")
        }, 0x60066);
        ct.SendToReplicateur(sql);

        // This row and the one keyed 0x60066 receive identical patterns.
        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+262|00262)[67][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+262|00262)[12345789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+262|00262)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+262|00262)[1-9][0-9]{8})$")
        }, 0x64066);
        ct.SendToReplicateur(sql);

        // regextel2 excludes 0 and 7 as the first digit here, leaving [12345689].
        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+46|0046)[7][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+46|0046)[12345689][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+46|0046)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+46|0046)[1-9][0-9]{8})$")
        }, 0x374000);
        ct.SendToReplicateur(sql);

        // The first digit is split differently here: [346] for regextel1 and [125789] for
        // regextel2, so a number whose first digit after the prefix is 0 matches neither.
        sql = new InsUpdateMagic("pays", new[]
        {
          new Field("regextel1", "^((0|\\+376|00376)[346][0-9]{8})$"),
          new Field("regextel2", "^((0|\\+376|00376)[125789][0-9]{8})$"),
          new Field("regexatel1", "^((0|\\+376|00376)[1-9][0-9]{8})$"),
          new Field("regexafax", "^((0|\\+376|00376)[1-9][0-9]{8})$")
        }, 0x18000);
        ct.SendToReplicateur(sql);
      }
    }
  }
}
