using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using MelleNix;
using Microsoft.Office.Interop.Excel;
using NorenPlugin;
using Range = Microsoft.Office.Interop.Excel.Range;
using Xunit;

namespace MelleNix.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectDataAnswersAnErrorForAKeyWithoutCaretOrTooFewStrings()
        {
            var connect = new Connect();
            bool newValues = true;
            try
            {
                Array strings = new[] { "RELIANCE-EQ", "LTP" };
                // A key without a caret, given with a field, is expected to give a text ending in
                // "Parameter error"; a key given without a field gives "-1"; neither case may
                // register a symbol in mapSymbolTopics.
                Assert.EndsWith("Parameter error", (string)connect.ConnectData(1, ref strings, ref newValues));

                strings = new[] { "RELIANCE-EQ^NSE" };
                Assert.Equal("-1", connect.ConnectData(2, ref strings, ref newValues));
                Assert.Empty(Connect.mapSymbolTopics);
            }
            finally
            {
                // These maps are static and outlive the Connect instance, so anything ConnectData
                // put in them would carry into later tests.
                Connect.mapEvleriaLinkData.Clear();
                Connect.mapEvleriaLinkDataTemp.Clear();
            }
        }

        [Fact]
        public async Task InsertScripToExcelPutsTheRtdFormulaIntoTheCell()
        {
            var cell = new FakeRange();
            Connect.xlWorkBook = new FakeWorkbook(new FakeWorksheet(cell));
            NorenXLStores.dispatcher = Dispatcher.CurrentDispatcher;

            Connect.InsertScripToExcel(new XLLinkItem { Exchange = "NSE", Trading_Symbol = "RELIANCE-EQ", RowIndex = 4, ColIndex = 2, IsInsert = true });

            // The expected formula names the server, then the key as symbol^exchange, then LTP as
            // the field. The five-second wait turns a write that never comes into a failure, not a
            // hang.
            Assert.Equal("=RTD(\"MelleNix.Connect\",,\"RELIANCE-EQ^NSE\",\"LTP\")", await cell.FormulaSet.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal((4, 2), cell.Address);
        }

        private class FakeWorkbook : Workbook
        {
            public FakeWorkbook(Worksheet sheet) => ActiveSheet = sheet;
            public string FullName => "Book1.xlsx";
            public object ActiveSheet { get; }
        }

        private class FakeWorksheet : Worksheet
        {
            public FakeWorksheet(Range cells) => Cells = cells;
            public Range Cells { get; }
        }

        private class FakeRange : Range
        {
            public (object, object) Address;
            public readonly TaskCompletionSource<object> FormulaSet = new TaskCompletionSource<object>();

            public object this[object RowIndex, object ColumnIndex]
            {
                // Records the row and column given to the Cells indexer and returns itself, so the
                // Formula set that follows lands on this fake and the address can be checked.
                get { Address = (RowIndex, ColumnIndex); return this; }
            }

            public object Formula
            {
                // Getting blocks until a formula has been set; a second set would throw, as a
                // TaskCompletionSource takes one result.
                get => FormulaSet.Task.Result;
                set => FormulaSet.SetResult(value);
            }
        }
    }
}
