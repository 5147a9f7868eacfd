using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instructions d'une sauvegarde rangées par bloc : one block per set of stores they concern,
    /// each sent as its own operations.
    /// </summary>
    public class BlockInstructions : IEnumerable<BlockInstructions.InformationBlock>
    {
        /// <summary>
        /// Bloc d'instructions qui concernent les mêmes magasins
        /// </summary>
        public class InformationBlock
        {
            public readonly string[] Magasins;
            public readonly List<Instruction> Instructions = new List<Instruction>();

            public InformationBlock(string[] Magasins)
            {
                this.Magasins = Magasins ?? new string[0];
            }

            public Instructions GetInstuctions()
            {
                return new Instructions(Instructions);
            }
        }

        private readonly List<InformationBlock> _Blocks = new List<InformationBlock>();

        /// <summary>
        /// Liste du bloc de ces magasins, à laquelle ajouter des instructions ; it is made on the
        /// first call.
        /// </summary>
        public List<Instruction> RetourEnCours(string[] Magasins)
        {
            var magasins = (Magasins ?? new string[0]).OrderBy(m => m).ToArray();
            InformationBlock block = _Blocks.Find(b => b.Magasins.OrderBy(m => m).SequenceEqual(magasins));
            if (block == null)
            {
                block = new InformationBlock(Magasins);
                _Blocks.Add(block);
            }
            return block.Instructions;
        }

        /// <summary>
        /// Liste du bloc du magasin
        /// </summary>
        public List<Instruction> RetourEnCours(long NoMagasin)
        {
            return RetourEnCours(new[] { NoMagasin.ToString() });
        }

        public IEnumerator<InformationBlock> GetEnumerator()
        {
            return _Blocks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
