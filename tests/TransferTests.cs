using System.IO;
using BelveNex.SMC.Managers;
using Xunit;

namespace BelveNex.SMC.Tests
{
    /// <summary>
    /// Import and export through OperationManager name WPF in the methods that carry them (the
    /// dispatcher calls of ImportPackage and ExportConstructsResponseAsync), so under Mono they are
    /// read, not run; what runs of them is tested here.
    /// </summary>
    public class TransferTests
    {
        [Fact]
        public void PurifyFileNameReplacesEachInvalidCharacter()
        {
            string invalid = new string(Path.GetInvalidFileNameChars());
            OperationManager manager = new OperationManager(UIInterfaceType.CommandLine);
            Assert.Equal("a" + new string('_', invalid.Length) + "b.c", manager.PurifyFileName("a" + invalid + "b.c"));
        }
    }
}
