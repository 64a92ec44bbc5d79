using System.Data;
using System.Data.SqlClient;

namespace GearsLibrary
{
    public class Gears
    {
        // The fields a document call reads: the document, where it lives, who acts and how.
        public class GearsParameter
        {
            public string _DocNo;
            public string _Table;
            public string _UserId;
            public string _Action;
            public string _TransType;
            public string _Connection;
            public int _Factor;
        }

        // Runs strSql on Conn and returns its first result set. Errors reach the caller.
        public static DataTable RetriveData2(string strSql, string Conn)
        {
            DataTable rsCah = new DataTable();
            using (SqlConnection cn = new SqlConnection(Conn))
            using (SqlDataAdapter da = new SqlDataAdapter(strSql, cn))
            {
                da.Fill(rsCah);
            }
            return rsCah;
        }
    }
}
