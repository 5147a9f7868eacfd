/*
 * Checks how DefinitionItem exposes a report's FileDescriptor (NoInterne becomes Id, Libelle
 * becomes Titre, Path becomes CategoryPath) and how CreateNewWithImage builds a creation entry
 * instead of a stored report.
 */
using MReportDesigner.Manager;
using norteRo.Metier.BaseSetup;
using Xunit;

namespace RepDaemon.Tests
{
    public class P022_DefinitionItemTests
    {
        [Fact]
        public void DefinitionItemDescribesAReportAndItsOwner()
        {
            var privee = new DefinitionItem(new MetierDefinitions.FileDescriptor
            {
                UID = "u-1", NoInterne = "42", Libelle = "Ventes par rayon", Category = MetierDefinitions.Category.Analyse, Path = "Ventes/Rayons", Profil = "16384"
            });
            Assert.Equal("42", privee.Id);
            Assert.Equal("u-1", privee.UID);
            Assert.Equal("Ventes par rayon", privee.Titre);
            Assert.Equal(MetierDefinitions.Category.Analyse, privee.Category);
            Assert.Equal("Ventes/Rayons", privee.CategoryPath);
            Assert.False(privee.IsPublic);
            // With this descriptor the item is expected to be non-public and to show
            // EditionPrivee48, unlike the creation entry below, whose image is the one passed in.
            Assert.Equal("EditionPrivee48", privee.Image);
            Assert.False(privee.NewCommand);

            // A creation entry is public and shows its own icon.
            var nouveau = DefinitionItem.CreateNewWithImage("new-etat", "Nouvel état", "Ajouter48");
            Assert.True(nouveau.NewCommand);
            Assert.True(nouveau.IsPublic);
            Assert.Equal("Ajouter48", nouveau.Image);
            Assert.Equal(MetierDefinitions.Category.Etats, nouveau.Category);
        }
    }
}
