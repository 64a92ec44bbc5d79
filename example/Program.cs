// The library's example: runs one job of GCommon on the database that GEARS_CONNECTION names and
// prints what it returns. bash stubs/run.sh dotnet run --project example -- JOB VALUES...
using System;
using GearsCommon;
using static GearsLibrary.Gears;

// GEARS_CONNECTION is stored on GCommon before ConnectionString() is read on the next line; an
// unset variable stores null.
GCommon._connectionString = Environment.GetEnvironmentVariable("GEARS_CONNECTION");
string conn = GCommon.ConnectionString();
// Missing arguments come back as null instead of throwing, so they reach GCommon as empty fields;
// A(0) is the job name.
string A(int i) => i < args.Length ? args[i] : null;
// Arguments go in the order TABLE DOC USER ACTION, so "Hold SalesOrder SO-1 admin HOLD" sets
// _Table SalesOrder, _DocNo SO-1, _UserId admin and _Action HOLD.
GearsParameter Doc() => new GearsParameter { _Table = A(1), _DocNo = A(2), _UserId = A(3), _Action = A(4), _Connection = conn };
// Convert.ToInt32 turns a missing FACTOR (null) into 0; a non-numeric one throws FormatException
// before any job runs.
GearsParameter Printed() => new GearsParameter { _Table = A(1), _DocNo = A(2), _Factor = Convert.ToInt32(A(3)), _Connection = conn };

// An unknown or missing job name falls to the usage text, which is printed like any job's result.
Console.WriteLine(A(0) switch
{
    "IsPrinted_Tag" => GCommon.IsPrinted_Tag(Printed()),
    "JOIsPrinted_Tag" => GCommon.JOIsPrinted_Tag(Printed()),
    "Activate" => GCommon.Activate(Doc()),
    "Deactivate" => GCommon.Deactivate(Doc()),
    "Hold" => GCommon.Hold(Doc()),
    "UnHold" => GCommon.UnHold(Doc()),
    "FuncGroupClose" => GCommon.FuncGroupClose(new GearsParameter { _UserId = A(1), _DocNo = A(2), _Connection = conn }),
    "TagCancel" => GCommon.TagCancel(new GearsParameter { _DocNo = A(1), _UserId = A(2), _TransType = A(3), _Connection = conn }),
    "SystemSetting" => GCommon.SystemSetting(A(1), conn),
    "ACCESS" => GCommon.ACCESS(A(1), A(2), A(3), conn),
    _ => "Jobs: IsPrinted_Tag|JOIsPrinted_Tag TABLE DOC FACTOR; Activate|Deactivate|Hold|UnHold TABLE DOC USER ACTION;"
        + " FuncGroupClose USER DOC; TagCancel DOC USER TRANSTYPE; SystemSetting CODE; ACCESS USER MODULE CODE"
});
