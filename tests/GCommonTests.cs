/*
 * Exercises each GCommon job end to end by writing rows straight into PostgreSQL through Npgsql
 * and then calling the job over the connection string from GEARS_CONNECTION. Results are checked
 * in the returned message text and by reading the affected Documents columns back from PostgreSQL.
 * Tests never delete their rows, so each one uses its own document numbers.
 */
using System;
using GearsCommon;
using Npgsql;
using Xunit;
using static GearsLibrary.Gears;

// Each job through GCommon, the SQL Server stand-in and PostgreSQL (bash stubs/run.sh dotnet test tests).
public class GCommonTests
{
    /// <summary>
    /// Expected messages end each row with this newline, which is "\n" on Linux.
    /// </summary>
    static readonly string NL = Environment.NewLine;

    public GCommonTests()
    {
        // xUnit creates a new instance for every test, so the static connection field is set again
        // before each one.
        GCommon._connectionString = Environment.GetEnvironmentVariable("GEARS_CONNECTION");
    }

    // Test rows go into PostgreSQL directly, with parameters.
    static object Sql(string sql, params object[] values)
    {
        // GEARS_POSTGRES reaches PostgreSQL directly, so setup and checks bypass GCommon entirely.
        using var db = new NpgsqlConnection(Environment.GetEnvironmentVariable("GEARS_POSTGRES"));
        db.Open();
        using var cmd = new NpgsqlCommand(sql, db);
        // Values bind to $1, $2, ... in the order given; null becomes DBNull, so an omitted
        // optional column is stored as SQL NULL.
        foreach (var value in values)
            cmd.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
        // Returns the first column of the first row, or null when the statement returns no rows,
        // as an INSERT does here.
        return cmd.ExecuteScalar();
    }

    static void AddDoc(string table, string doc, string doc2 = null, string doc3 = null, string transType = null) =>
        Sql("INSERT INTO Documents (TableName, DocNumber, DocNumber2, DocNumber3, TransType) VALUES ($1, $2, $3, $4, $5)",
            table, doc, doc2, doc3, transType);

    /// <summary>
    /// IS NOT DISTINCT FROM lets a null doc2 match rows whose DocNumber2 is NULL, which = would
    /// never match; the column name is spliced into the text, and only the table and document
    /// values are parameters.
    /// </summary>
    static object Column(string column, string table, string doc, string doc2 = null) =>
        Sql($"SELECT {column} FROM Documents WHERE TableName = $1 AND DocNumber = $2 AND DocNumber2 IS NOT DISTINCT FROM $3",
            table, doc, doc2);

    /// <summary>
    /// Factor and trans type keep their defaults (0 and null) and are set by the tests that need
    /// them.
    /// </summary>
    static GearsParameter Gp(string table, string doc, string user = null, string action = null) =>
        new GearsParameter { _Table = table, _DocNo = doc, _UserId = user, _Action = action, _Connection = GCommon.ConnectionString() };

    [Fact]
    public void EmptyFieldsGiveEveryParameterMessageWithoutCallingTheDatabase()
    {
        var gp = new GearsParameter();
        // The TableName message has a space before its newline, and the DocNumber message comes
        // first.
        string docTable = "Parameter DocNumber must not be empty!" + NL + "Parameter TableName must not be empty! " + NL;
        string docUser = "Parameter Docno must not be empty!" + NL + "Parameter UserID must not be empty!" + NL;
        foreach (var call in new Func<GearsParameter, string>[] { GCommon.IsPrinted_Tag, GCommon.JOIsPrinted_Tag, GCommon.Activate, GCommon.Deactivate, GCommon.Hold, GCommon.UnHold })
            Assert.Equal(docTable, call(gp));
        Assert.Equal(docUser, GCommon.FuncGroupClose(gp));
        // TagCancel adds a third message after the two that FuncGroupClose gives.
        Assert.Equal(docUser + "Parameter Transtype must not be empty!" + NL, GCommon.TagCancel(gp));
    }

    [Fact]
    public void IsPrintedTagAddsTheFactor()
    {
        AddDoc("SalesOrder", "SO-P1");
        var gp = Gp("SalesOrder", "SO-P1");
        gp._Factor = 2;
        // An empty string means success; one call with factor 2 must leave PrintCount at 2.
        Assert.Equal("", GCommon.IsPrinted_Tag(gp));
        Assert.Equal(2, Column("PrintCount", "SalesOrder", "SO-P1"));
    }

    [Fact]
    public void JOIsPrintedTagMatchesAllThreeParts()
    {
        AddDoc("JobOrder", "JO-1", "A", "2");
        AddDoc("JobOrder", "JO-1", "B", "2");
        // DocNo packs DocNumber, DocNumber2 and DocNumber3 separated by " | "; only row A may
        // change, so row B keeps 0.
        var gp = Gp("JobOrder", "JO-1 | A | 2");
        gp._Factor = 1;
        Assert.Equal("", GCommon.JOIsPrinted_Tag(gp));
        Assert.Equal(1, Column("PrintCount", "JobOrder", "JO-1", "A"));
        Assert.Equal(0, Column("PrintCount", "JobOrder", "JO-1", "B"));
    }

    [Theory]
    [InlineData("Activate", "IsInactive", false)]
    [InlineData("Deactivate", "IsInactive", true)]
    [InlineData("Hold", "IsHold", true)]
    [InlineData("UnHold", "IsHold", false)]
    public void StateCallsSetTheirFlagAndRecordTheUser(string job, string flag, bool value)
    {
        string doc = "SO-" + job;
        AddDoc("SalesOrder", doc);
        // Setting the flag to the opposite value first proves the call, not the setup, produced
        // the expected value.
        Sql($"UPDATE Documents SET {flag} = $1 WHERE DocNumber = $2", !value, doc);
        Func<GearsParameter, string> call = job switch
        {
            "Activate" => GCommon.Activate, "Deactivate" => GCommon.Deactivate, "Hold" => GCommon.Hold, _ => GCommon.UnHold
        };
        // The apostrophe in the user name must come back unchanged in UpdatedBy.
        Assert.Equal("", call(Gp("SalesOrder", doc, "O'Brien", job.ToUpper())));
        Assert.Equal(value, Column(flag, "SalesOrder", doc));
        Assert.Equal("O'Brien", Column("UpdatedBy", "SalesOrder", doc));
        Assert.Equal(job.ToUpper(), Column("LastAction", "SalesOrder", doc));
    }

    [Fact]
    public void AMissingDocumentGivesBothRefusalRows()
    {
        // With no matching row, Hold returns two rows in this order, each ending in NL.
        Assert.Equal("SO-9 not held" + NL + "SO-9 not found in SalesOrder" + NL, GCommon.Hold(Gp("SalesOrder", "SO-9", "admin", "HOLD")));
    }

    [Fact]
    public void FuncGroupCloseCollectsEveryRow()
    {
        AddDoc("Delivery", "SO-F1");
        AddDoc("SalesOrder", "SO-F1");
        // No table is given, yet the expected rows name both Delivery and SalesOrder.
        var gp = Gp(null, "SO-F1", "admin");
        string sms = GCommon.FuncGroupClose(gp);
        Assert.Contains("Delivery SO-F1 closed" + NL, sms);
        Assert.Contains("SalesOrder SO-F1 closed" + NL, sms);
        Assert.Equal(true, Column("IsClosed", "Delivery", "SO-F1"));
        gp._DocNo = "SO-F9";
        Assert.Equal("SO-F9 not found" + NL, GCommon.FuncGroupClose(gp));
    }

    [Fact]
    public void TagCancelCancelsTheDocumentOfThatTransType()
    {
        AddDoc("SalesOrder", "SO-C1", transType: "SO");
        var gp = Gp(null, "SO-C1", "admin");
        gp._TransType = "SO";
        Assert.Equal("", GCommon.TagCancel(gp));
        Assert.Equal(true, Column("IsCancelled", "SalesOrder", "SO-C1"));
    }

    [Fact]
    public void SystemSettingReadsTheValueGivesEmptyWhenMissingAndThrowsWhenTheCallFails()
    {
        // The code contains an apostrophe and the value has surrounding spaces, which the expected
        // result drops.
        Sql("INSERT INTO it.SystemSetting (Code, Value) VALUES ($1, $2)", "O'Brien", " Gears Co ");
        Assert.Equal("Gears Co", GCommon.SystemSetting("O'Brien", GCommon.ConnectionString()));
        Assert.Equal("", GCommon.SystemSetting("NO_SUCH_CODE", GCommon.ConnectionString()));
        // Nothing listens on port 1, so after the one-second timeout the failure surfaces as
        // SqlException rather than an empty string.
        Assert.Throws<System.Data.SqlClient.SqlException>(() => GCommon.SystemSetting("O'Brien", "Server=tcp:127.0.0.1,1;Connect Timeout=1;Encrypt=False"));
    }

    [Fact]
    public void AccessIsGrantedOnlyThroughARoleHoldingTheCodeForThatModule()
    {
        // ana holds CLERK (SO: ADD,EDIT) and VIEWER (PO: VIEW); ADMIN holds DEL on SO but no user
        // has it, and ben has no roles.
        Sql("INSERT INTO it.Users VALUES ($1), ($2)", "ana", "ben");
        Sql("INSERT INTO it.UsersDetail VALUES ($1, $2), ($1, $3)", "ana", "CLERK", "VIEWER");
        Sql("INSERT INTO it.UserRolesDetail VALUES ($1, $2, $3), ($4, $5, $6), ($7, $2, $8)",
            "CLERK", "SO", "ADD,EDIT", "VIEWER", "PO", "VIEW", "ADMIN", "DEL");
        string conn = GCommon.ConnectionString();
        Assert.Equal("WITH ACCESS" + NL, GCommon.ACCESS("ana", "SO", "EDIT", conn));
        // VIEW is granted only for PO, DEL only through the unheld ADMIN role, and ben has no
        // role, so each case gives an empty string.
        Assert.Equal("", GCommon.ACCESS("ana", "SO", "VIEW", conn));
        Assert.Equal("", GCommon.ACCESS("ana", "SO", "DEL", conn));
        Assert.Equal("", GCommon.ACCESS("ben", "SO", "EDIT", conn));
    }
}
