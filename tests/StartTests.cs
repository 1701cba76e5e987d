using System.Linq;
using CyteNo;
using Xunit;

namespace CyteNo.Tests
{
    [Collection("Program")]
    public sealed class StartTests
    {
        readonly ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void DeskShowsTheItemsOfItsFolderAsTiles()
        {
            program.WaitFor(() => program.ListedNames().Length == 3);
            Assert.Equal(new[] { "Reports", "notes.txt", "plan.csv" }, program.ListedNames());
            program.WaitFor(() => Commns.ItemsC.Rendered.Count(t => t.Visible && t.Descriptor != null) == 3);
            Assert.True(program.Ui(() => program.Window.CurrentCollection.Name == program.Window.Desk.Name));
        }
    }
}
