// Does the COM client program's part: ComClient HOST PORT USER
using System;
using System.Linq;
using KBiRgrupBD;

// Set_Appserver takes host and port from the first two arguments; fewer than three arguments make
// an args index throw IndexOutOfRangeException.
var server = new KBiRgrup();
server.Set_Appserver(args[0], args[1]);

int login = server.ProgramLogin(new object[] { args[2] }, out object loginOut, out string loginError);
Console.WriteLine($"login: {login} {Show(loginOut)} {loginError}");

object parameters = new object[] { "2026" };
object ownerData = "owner";
// Params and OwnerData go by ref, so they may hold new values after the call.
object records = server.AS_GetRecords("dspEmpleados", -1, out int recsOut, 0, "SELECT * FROM EMPLEADOS", ref parameters, ref ownerData);
Console.WriteLine($"records: {Show(records)} ({recsOut} params)");

int sql = server.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 1" }, out object sqlOut, out string sqlError);
Console.WriteLine($"sql: {sql} {Show(sqlOut)} {sqlError}");

server.Dispose();

// Show prints object arrays recursively in brackets, so {1, {2}} shows as [1, [2]]; other values
// go through Convert.ToString.
static string Show(object value) => value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : Convert.ToString(value);
