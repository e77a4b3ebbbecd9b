/*
 * Tests the employee sheet mapping and housing normalisation. MapHeader turns a header row into
 * column-name to index pairs. SqlValue turns one cell into a ready SQL literal for its field, or
 * null when the cell should change nothing. EmployeeHousing maps free text onto its fixed
 * categories and cleans locations.
 */
using System.Linq;
using Work_Hub.Employee.Employee2;
using Xunit;

namespace WorkHub.Tests;

// The Add / Update Employees (Import) pages read their sheet through EmployeeSheet; the Add Employee page and the
// employee import classify and store housing through EmployeeHousing.
public class EmployeeSheetTests
{
    /// <summary>
    /// Finds a field by its column name; First throws if no field has that name.
    /// </summary>
    private static EmployeeSheet.Field F(string col) => EmployeeSheet.Fields.First(f => f.Col == col);

    [Fact]
    public void HeadersMatchByColumnNameOrArabicOrEnglishTitle()
    {
        // The map's values are header positions: "Notes" matches no field, and "Basic  Salary"
        // still matches even with its doubled space.
        var map = EmployeeSheet.MapHeader(new[] { "Employee Code", "الرقم الوظيفي", "full_name_en", "Notes", "تاريخ التعيين", "Basic  Salary" });
        Assert.Equal(0, map["emp_code"]);
        Assert.Equal(1, map["ee_no"]);
        Assert.Equal(2, map["full_name_en"]);
        Assert.Equal(4, map["hire_date"]);
        Assert.Equal(5, map["basic_salary"]);
        Assert.False(map.ContainsKey("full_name_ar"));
    }

    [Fact]
    public void DatesComeFromExcelSerialsOrDayMonthYearText()
    {
        // The number is read as an Excel date serial, and the result comes back as a quoted SQL
        // date.
        Assert.Equal("'2019-03-03'", EmployeeSheet.SqlValue(F("hire_date"), "43527"));
        Assert.Equal("'2020-04-15'", EmployeeSheet.SqlValue(F("birth_date"), "15/04/2020"));
        // Text that is neither a serial nor a day/month/year date gives null, so the stored date
        // stays as it is.
        Assert.Null(EmployeeSheet.SqlValue(F("hire_date"), "soon"));
    }

    [Fact]
    public void BlankOrUnreadableCellsChangeNothing()
    {
        Assert.Null(EmployeeSheet.SqlValue(F("mobile"), "   "));
        Assert.Null(EmployeeSheet.SqlValue(F("basic_salary"), "n/a"));
        Assert.Null(EmployeeSheet.SqlValue(F("gender"), "x"));
    }

    [Fact]
    public void NumbersGenderAndTextBecomeSafeSqlValues()
    {
        // The thousands separator is dropped, and numbers are returned without quotes.
        Assert.Equal("1250.50", EmployeeSheet.SqlValue(F("basic_salary"), "1,250.50"));
        Assert.Equal("N'F'", EmployeeSheet.SqlValue(F("gender"), "أنثى"));
        Assert.Equal("N'M'", EmployeeSheet.SqlValue(F("gender"), "Male"));
        // Text is returned as an N'...' literal with its single quote doubled.
        Assert.Equal("N'O''Brien'", EmployeeSheet.SqlValue(F("full_name_en"), "O'Brien"));
        // 25 digits are cut to the first 20 for the mobile field.
        Assert.Equal("N'" + new string('9', 20) + "'", EmployeeSheet.SqlValue(F("mobile"), new string('9', 25)));
    }

    [Fact]
    public void LookupColumnsStoreTheCodeOfTheNamedRow()
    {
        string asked = null;
        // Lookup fields pass the table name and the cell to the callback and store the id it
        // returns.
        Assert.Equal("7", EmployeeSheet.SqlValue(F("dept_id"), "Finance", (table, name) => { asked = table + ":" + name; return 7; }));
        Assert.Equal("departments:Finance", asked);
        // A callback that finds no row (returns null) leaves the column unchanged.
        Assert.Null(EmployeeSheet.SqlValue(F("job_title_id"), "Clerk", (_, _) => null));
    }
}

public class EmployeeHousingTests
{
    [Fact]
    public void PayCategoryAndAccommodationAreNormalisedOrRejected()
    {
        // Matching trims the text and ignores case; "Ops" counts as Operative, and text that
        // matches no category gives "".
        Assert.Equal(EmployeeHousing.Operative, EmployeeHousing.NormalizeEmploymentType("Ops"));
        Assert.Equal(EmployeeHousing.Staff, EmployeeHousing.NormalizeEmploymentType(" staff "));
        Assert.Equal("", EmployeeHousing.NormalizeEmploymentType("Manager"));
        // "Camp 4" is classed as company housing and "own" as self; an answer like "Yes" matches
        // neither.
        Assert.Equal(EmployeeHousing.Company, EmployeeHousing.NormalizeAccommodationType("Camp 4"));
        Assert.Equal(EmployeeHousing.Self, EmployeeHousing.NormalizeAccommodationType("own"));
        Assert.Equal("", EmployeeHousing.NormalizeAccommodationType("Yes"));
    }

    [Fact]
    public void LocationIsTrimmedCollapsedAndCapped()
    {
        // Runs of spaces and tabs collapse to one space, and the ends are trimmed.
        Assert.Equal("Barwa Al Baraha", EmployeeHousing.CleanLocation("  Barwa   Al\tBaraha "));
        // Longer text is cut to 100 characters.
        Assert.Equal(100, EmployeeHousing.CleanLocation(new string('x', 130)).Length);
    }
}
