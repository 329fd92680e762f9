// Stand-in for Microsoft.Office.Interop.Excel: Excel is the host program and no registry here serves
// its interop package. Interfaces with only the members that MelleNix uses.
namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_AfterCalculateEventHandler();

    public interface Application
    {
        string Version { get; }

        Workbooks Workbooks { get; }

        event AppEvents_AfterCalculateEventHandler AfterCalculate;
    }

    public interface Workbooks
    {
        int Count { get; }

        Workbook this[object Index] { get; }
    }

    public interface Workbook
    {
        string FullName { get; }

        object ActiveSheet { get; }
    }

    public interface Worksheet
    {
        Range Cells { get; }
    }

    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; }

        object Formula { get; set; }
    }
}
