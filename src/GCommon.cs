/*
 * Runs stored procedures that change a document's status (print flag, activate, deactivate, hold,
 * unhold, cancel, group close), and two lookups: one reads a system setting and one checks a
 * user's access to a module. Each status method first checks the required fields of the parameter
 * object and adds one line for each missing field. If any line was added, it returns those lines
 * without calling the database. Otherwise it builds an EXECUTE string with every value passed
 * through Quote and runs it with GearsLibrary.Gears.RetriveData2 on gp._Connection. It then joins
 * the returned rows into newline-separated messages, so an empty result means there was nothing to
 * report.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace GearsCommon
{
    /// <summary>
    /// All members are static, so the class is used without creating instances.
    /// </summary>
    public class GCommon
    {

        /// <summary>
        /// This value is shared process-wide by every caller, and nothing in this class sets it;
        /// the methods below take their connection from gp._Connection or a Conn argument instead.
        /// </summary>
        public static string _connectionString;

        /// <summary>
        /// Returns whatever was last assigned to _connectionString, which is null until something
        /// assigns it.
        /// </summary>
        public static string ConnectionString()
        {
            return GCommon._connectionString;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a '...' literal, e.g. O'Neil becomes
        /// O''Neil; null becomes an empty string, so a missing value is sent as ''.
        /// </summary>
        private static string Quote(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        public static string IsPrinted_Tag(GearsLibrary.Gears.GearsParameter gp)
        {

            string sms = "";
            string strSql;
            DataTable rsCah;

            // Both checks run before any return, so a caller missing both fields gets two lines
            // rather than just the first.
            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter DocNumber must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._Table))
            {
                sms += "Parameter TableName must not be empty! " + Environment.NewLine;

            }

            // A non-empty sms here means validation failed, and returning now stops the procedure
            // from being called with blank keys.
            if (!String.IsNullOrEmpty(sms))
                return sms;

            if (String.IsNullOrEmpty(sms))
            {

                // The arguments are positional, so their order must match the procedure's
                // parameter list: table, document number, factor.
                strSql = "EXECUTE sp_UpdatePrint '" + Quote(gp._Table) + "','" + Quote(gp._DocNo) + "','" + Quote(Convert.ToString(gp._Factor)) + "'";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                // Msg values are collected only when more than one row comes back; with zero or
                // one row the method returns the empty string.
                if (rsCah.Rows.Count > 1)
                {

                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }

                }


            }

            return sms;

        }

        public static string JOIsPrinted_Tag(GearsLibrary.Gears.GearsParameter gp)
        {

            string sms = "";
            string strSql;
            DataTable rsCah;
            string _docnumber, _docnumber2, _docnumber3;

            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter DocNumber must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._Table))
            {
                sms += "Parameter TableName must not be empty! " + Environment.NewLine;

            }

            if (!String.IsNullOrEmpty(sms))
                return sms;

            if (String.IsNullOrEmpty(sms))
            {


                // _DocNo must hold at least three '|'-separated parts, e.g. "J1 | 5 | 2" gives J1,
                // 5 and 2 after Trim; fewer parts make the index throw IndexOutOfRangeException,
                // and any part past the third is ignored.
                _docnumber = gp._DocNo.Split('|')[0].Trim();
                _docnumber2 = gp._DocNo.Split('|')[1].Trim();
                _docnumber3 = gp._DocNo.Split('|')[2].Trim();

                // The first part goes in the document-number slot and the other two go after the
                // factor, so the argument order differs from the order the parts appear in _DocNo.
                strSql = "EXECUTE sp_UpdateJOPrint '" + Quote(gp._Table) + "','" + Quote(_docnumber) + "','" + Quote(Convert.ToString(gp._Factor)) + "','" + Quote(_docnumber2) + "','" + Quote(_docnumber3) + "'";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                if (rsCah.Rows.Count > 1)
                {

                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }

                }


            }

            return sms;

        }

        public static string Activate(GearsLibrary.Gears.GearsParameter gp)
        {
            string sms = "";
            string strSql;
            DataTable rsCah;

            if (string.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter DocNumber must not be empty!" + Environment.NewLine;
            }

            if (string.IsNullOrEmpty(gp._Table))
            {
                sms += "Parameter TableName must not be empty! " + Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(sms))
                return sms;

            if (string.IsNullOrEmpty(sms))
            {
                // _UserId and _Action are not validated above, so a null value is sent as '' by
                // Quote.
                strSql = "EXECUTE sp_Activate '" + Quote(gp._Table) + "','" + Quote(gp._DocNo) + "', '" + Quote(gp._UserId) + "' ,'" + Quote(gp._Action) + "' ";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);
                
                // As in IsPrinted_Tag, only a result of two or more rows produces messages.
                if (rsCah.Rows.Count > 1)
                {
                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }
                }

            }
            return sms;
        }

        public static string Deactivate(GearsLibrary.Gears.GearsParameter gp)
        {
            string sms = "";
            string strSql;
            DataTable rsCah;

            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter DocNumber must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._Table))
            {
                sms += "Parameter TableName must not be empty! " + Environment.NewLine;
            }

            if (!String.IsNullOrEmpty(sms))
                return sms;

            if (String.IsNullOrEmpty(sms))
            {

                // Same argument order as Activate: table, document number, user, action; only the
                // procedure name differs.
                strSql = "EXECUTE sp_Deactivate '" + Quote(gp._Table) + "','" + Quote(gp._DocNo) + "' , '" + Quote(gp._UserId) + "' ,'" + Quote(gp._Action) + "' ";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                if (rsCah.Rows.Count > 1)
                {

                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }

                }

               
            }
            return sms;
        }

        public static string Hold(GearsLibrary.Gears.GearsParameter gp)
        {
            string sms = "";
            string strSql;
            DataTable rsCah;

            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter DocNumber must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._Table))
            {
                sms += "Parameter TableName must not be empty! " + Environment.NewLine;
            }

            if (!String.IsNullOrEmpty(sms))
                return sms;

            if (String.IsNullOrEmpty(sms))
            {

                // Same four positional arguments as Activate and Deactivate, sent to the hold
                // procedure.
                strSql = "EXECUTE sp_Hold '" + Quote(gp._Table) + "','" + Quote(gp._DocNo) + "', '" + Quote(gp._UserId) + "' ,'" + Quote(gp._Action) + "' ";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                if (rsCah.Rows.Count > 1)
                {

                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }

                }

              
            }
            return sms;
        }

        public static string UnHold(GearsLibrary.Gears.GearsParameter gp)
        {
            string sms = "";
            string strSql;
            DataTable rsCah;

            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter DocNumber must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._Table))
            {
                sms += "Parameter TableName must not be empty! " + Environment.NewLine;
            }

            if (!String.IsNullOrEmpty(sms))
                return sms;

            if (String.IsNullOrEmpty(sms))
            {

                // Mirrors Hold with the same four arguments, sent to the unhold procedure.
                strSql = "EXECUTE sp_Unhold '" + Quote(gp._Table) + "','" + Quote(gp._DocNo) + "' , '" + Quote(gp._UserId) + "' ,'" + Quote(gp._Action) + "' ";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                if (rsCah.Rows.Count > 1)
                {

                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }

                }

              
            }
            return sms;
        }

        public static string FuncGroupClose(GearsLibrary.Gears.GearsParameter gp)
        {
            string sms = "";
            string strSql;
            DataTable rsCah;

            // Unlike the methods above, this one requires _UserId and not _Table, because the
            // procedure takes only a user and a document number.
            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter Docno must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._UserId))
            {
                sms += "Parameter UserID must not be empty!" + Environment.NewLine;
            }

            if (!String.IsNullOrEmpty(sms))
                return sms;


            if (String.IsNullOrEmpty(sms))
            {
                // The user id comes first here, the reverse of the document-first order used by
                // the other procedures.
                strSql = "EXECUTE sp_FuncGroupClose '" + Quote(gp._UserId) + "' ,'" + Quote(gp._DocNo) + "'";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                // Every returned row adds its first column, whatever that column is named, so even
                // a single row becomes a message.
                foreach (DataRow row1 in rsCah.Rows)
                {
                    sms = sms + row1[0].ToString() + System.Environment.NewLine;
                }



            }
            return sms;
        }

        public static string TagCancel(GearsLibrary.Gears.GearsParameter gp)
        {
            string sms = "";
            string strSql;
            DataTable rsCah;

            if (String.IsNullOrEmpty(gp._DocNo))
            {
                sms += "Parameter Docno must not be empty!" + Environment.NewLine;
            }

            if (String.IsNullOrEmpty(gp._UserId))
            {
                sms += "Parameter UserID must not be empty!" + Environment.NewLine;
            }

            // TransType is a third required field, and all three messages can come back together.
            if (String.IsNullOrEmpty(gp._TransType))
            {
                sms += "Parameter Transtype must not be empty!" + Environment.NewLine;
            }

            if (!String.IsNullOrEmpty(sms))
                return sms;


            if (String.IsNullOrEmpty(sms))
            {
                // The argument order is document number, user id, transaction type, with no table
                // argument.
                strSql = "EXECUTE sp_Cancel '" + Quote(gp._DocNo) + "','" + Quote(gp._UserId) + "','" + Quote(gp._TransType) + "'";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, gp._Connection);

                if (rsCah.Rows.Count > 1)
                {

                    foreach (DataRow row1 in rsCah.Rows)
                    {
                        sms = sms + row1["Msg"].ToString() + System.Environment.NewLine;
                    }

                }

              
            }
            return sms;
        }

        public static string SystemSetting(string WhatCode, string Conn)
        {

            string _action = "GET";
            string _DocNumber = "N/A";
            string result = null;

            try
            {
                DataTable rs;
                // The action and document number are fixed constants sent unquoted; only WhatCode
                // comes from the caller.
                rs = GearsLibrary.Gears.RetriveData2("execute sp_SystemSetting'" + _action + "','" + Quote(WhatCode) + "','" + _DocNumber + "'", Conn);

                if (rs.Rows.Count > 0)
                {
                    // Only the first column of the first row is used, and any further rows or
                    // columns are ignored; a DBNull cell turns into an empty string through
                    // ToString.
                    result = rs.Rows[0][0].ToString();
                }


            }
            catch
            {
                // A bare throw rethrows with the original stack trace, so this catch adds no
                // handling.
                throw;
            }

            // The caller gets a trimmed, non-null string, and it is empty when no row came back; a
            // failed database call reaches the caller as its exception.
            return (result ?? "").Trim();

        }

        //Check if user Belongs to role with access on the Gears CS Module

        public static string ACCESS(string userid, string transtype,string code, string Conn)
        {
            string result = "";

           
            if (String.IsNullOrEmpty(result))
            {

                string strSql;
                DataTable rsCah;

                // A row comes back when any of the user's roles has a detail row for this module
                // whose Access value contains code as a substring, e.g. code "E" matches Access
                // "AED"; the joins go from the user to the user's roles and then to the role
                // details.
                strSql = "select Access from it.Users A inner join It.UsersDetail B on A.UserID = B.UserID inner join it.UserRolesDetail C on B.RoleID = C.RoleID  where A.UserID= '" + Quote(userid) + "'  and ModuleID='" + Quote(transtype) + "'  and Access like  '%" + Quote(code) + "%'";
                rsCah = GearsLibrary.Gears.RetriveData2(strSql, Conn);

                if (rsCah.Rows.Count > 0)
                {

                    // The answer is text: "WITH ACCESS" plus a newline when at least one row
                    // matched, otherwise the empty string.
                    result = "WITH ACCESS" + System.Environment.NewLine;

                }

            }
            return result;
        }
    }
}
