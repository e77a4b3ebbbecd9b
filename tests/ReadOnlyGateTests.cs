/*
 * Tests the write block that ReadOnlyGate applies to SQL text. IsWriteStatement classifies a
 * statement. Once Enable has switched the gate on, Assert and AssertWriteApi throw
 * ReadOnlyModeException for writes, except inside a SystemWrite scope.
 */
using Work_Hub.Data;
using Xunit;

// Tests share static state of the program (ReadOnlyGate, PermissionGate, App settings): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkHub.Tests;

// The lapsed-subscription write block: DatabaseHelper passes every statement through ReadOnlyGate.Assert.
public class ReadOnlyGateTests
{
    [Fact]
    public void WritesAreFoundOutsideCommentsAndLiterals()
    {
        Assert.False(ReadOnlyGate.IsWriteStatement("SELECT name FROM employees WHERE code = 5"));
        Assert.True(ReadOnlyGate.IsWriteStatement("update employees set name = N'x'"));
        // Write keywords after a line comment, inside a block comment, in a quoted literal or in a
        // bracketed name are ignored. A doubled quote does not end a literal, so the DELETE after
        // the semicolon still counts.
        Assert.False(ReadOnlyGate.IsWriteStatement("SELECT 1 -- UPDATE employees SET a = 1"));
        Assert.False(ReadOnlyGate.IsWriteStatement("SELECT 1 /* DELETE FROM pass */"));
        Assert.False(ReadOnlyGate.IsWriteStatement("SELECT N'INSERT INTO x' AS note, [delete] FROM t"));
        Assert.True(ReadOnlyGate.IsWriteStatement("SELECT 'it''s' AS a; DELETE FROM t"));
    }

    [Fact]
    public void EnabledGateRefusesWritesButNotReadsOrSystemWrites()
    {
        ReadOnlyGate.Enable("test");
        try
        {
            ReadOnlyGate.Assert("SELECT * FROM employees");
            Assert.Throws<ReadOnlyModeException>(() => ReadOnlyGate.Assert("DELETE FROM employees"));
            Assert.Throws<ReadOnlyModeException>(() => ReadOnlyGate.AssertWriteApi());
            // SystemWrite lets the plan update through only while its scope is open; the same
            // statement right after the scope is refused again.
            using (ReadOnlyGate.SystemWrite())
                ReadOnlyGate.Assert("UPDATE company_info SET plan = 'Free'");
            Assert.Throws<ReadOnlyModeException>(() => ReadOnlyGate.Assert("UPDATE company_info SET plan = 'Free'"));
        }
        finally
        {
            // Disable runs in finally so a failed assertion cannot leave the gate on for the other
            // tests; after it, deletes pass again.
            ReadOnlyGate.Disable();
        }
        ReadOnlyGate.Assert("DELETE FROM employees");
    }
}
