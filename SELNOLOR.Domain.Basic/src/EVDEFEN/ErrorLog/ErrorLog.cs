/*
 * Records an error in two places: first a row inserted through the B2B_InsertExceptionLogging
 * stored procedure, then a text file written through Logger.WriteLog. One overload takes an
 * Exception and pulls its message, type name, source, stack trace and target site from it. The
 * other takes only a message string and fills those four exception columns with a fixed "Offline
 * Error" label. Both build the same eleven parameters, call the database before writing the file,
 * and rethrow any failure to the caller.
 */
namespace EVDEFEN.ErrorLog
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Xml.Xsl;
    using SELNOLOR.Domain.Basic;
    using SELNOLOR.Domain.Basic.DAL;
    public class ErrorLog
    {
        /// <summary>
        /// Read from the ConnectionString app setting when each instance is created; both overloads
        /// open a new SqlConnection with it on every call.
        /// </summary>
        private string strConnectionString = ConfigurationSettings.AppSettings["ConnectionString"];

        //****************************************************************************
        // this function to insert exception into database
        //****************************************************************************
        public void InsertExceptionLogging(string strService, Exception ex, string strApplication, string strPage, string strClass, string strMethod, string strURL)
        {
            // ex must not be null: ex.GetType() would throw, and the catch below passes that on to
            // the caller.
            try
            {
                //return immediately because it's fine.
                if (ex.GetType().Name == "ThreadAbortException")
                {
                    return;
                }


                string strCommandText = @"B2B_InsertExceptionLogging";//insert

                SqlParameter[] arparms = new SqlParameter[11];
                arparms[0] = new SqlParameter("@ELD_EXSERVICE", strService);
                // The type name goes into the message and again, alone, into @ELD_EXTYP, e.g.
                // "Input string was not in a correct format. - Error Type: FormatException".
                arparms[1] = new SqlParameter("@ELD_EXMGS", ex.Message.ToString() + " - Error Type: " + ex.GetType().Name);
                arparms[2] = new SqlParameter("@ELD_EXTYP", ex.GetType().Name);
                // Source, StackTrace and TargetSite are null for an exception that was created but
                // never thrown; Convert.ToString gives an empty string for them.
                arparms[3] = new SqlParameter("@ELD_EXSOURCE", Convert.ToString(ex.Source));
                arparms[4] = new SqlParameter("@ELD_EXSTACKTRACE", Convert.ToString(ex.StackTrace));
                arparms[5] = new SqlParameter("@ELD_TARGETSITE", Convert.ToString(ex.TargetSite));
                arparms[6] = new SqlParameter("@ELD_EXAPP", strApplication);
                arparms[7] = new SqlParameter("@ELD_EXPAGE", strPage);
                arparms[8] = new SqlParameter("@ELD_EXCLASS", strClass);
                arparms[9] = new SqlParameter("@ELD_EXMETHOD", strMethod);
                arparms[10] = new SqlParameter("@ELD_EXURL", strURL);
                // The file below is written only if this call returns; a database failure skips it
                // and is rethrown.
                SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString), CommandType.StoredProcedure, strCommandText, arparms);

                //write exception in to txt file
                string strDateTime = System.DateTime.Now.ToString("hh-mm-ss-tt");
                // hh is 12-hour time and tt adds AM or PM, so page "Cart", class "Order", method
                // "Save" at 2:05:09 in the afternoon gives "Cart_Order_Save_02-05-09-PM"; with no
                // date, the same name recurs each day and within one second.
                string strFileName = strPage + "_" + strClass + "_" + strMethod + "_" + strDateTime;
                string strException = "Error: " + ex.Message.ToString() + " Stack: " + Convert.ToString(ex.StackTrace);
                Logger.WriteLog(strService, strApplication, strFileName, strMethod, strException, "txt");
            }
            catch (Exception e)
            {
                // Rethrowing with throw keeps the stack trace, so callers see where the failure
                // was raised.
                throw;
            }
        }

        /// <summary>
        /// Takes a plain message when there is no Exception object, so there is no
        /// ThreadAbortException check.
        /// </summary>
        public void InsertExceptionLogging(string strService, string strException, string strApplication, string strPage, string strClass, string strMethod, string strURL)
        {
            try
            {
                string strCommandText = @"B2B_InsertExceptionLogging";//insert

                SqlParameter[] arparms = new SqlParameter[11];
                arparms[0] = new SqlParameter("@ELD_EXSERVICE", strService);
                // Stored as given, without the " - Error Type:" suffix the other overload adds.
                arparms[1] = new SqlParameter("@ELD_EXMGS", strException);
                // The four exception-only columns get this fixed label in place of real exception
                // data.
                arparms[2] = new SqlParameter("@ELD_EXTYP", "Offline Error");
                arparms[3] = new SqlParameter("@ELD_EXSOURCE", "Offline Error");
                arparms[4] = new SqlParameter("@ELD_EXSTACKTRACE", "Offline Error");
                arparms[5] = new SqlParameter("@ELD_TARGETSITE", "Offline Error");
                arparms[6] = new SqlParameter("@ELD_EXAPP", strApplication);
                arparms[7] = new SqlParameter("@ELD_EXPAGE", strPage);
                arparms[8] = new SqlParameter("@ELD_EXCLASS", strClass);
                arparms[9] = new SqlParameter("@ELD_EXMETHOD", strMethod);
                arparms[10] = new SqlParameter("@ELD_EXURL", strURL);
                SqlHelper.ExecuteNonQuery(new SqlConnection(strConnectionString), CommandType.StoredProcedure, strCommandText, arparms);

                //write exception in to txt file
                string strDateTime = System.DateTime.Now.ToString("hh-mm-ss-tt");
                string strFileName = strPage + "_" + strClass + "_" + strMethod + "_" + strDateTime;
                // A null strException throws here, after the database call has already run.
                string strExceptionWriteFile = "Error: " + strException.ToString() + " Stack: Offline Error";
                Logger.WriteLog(strService, strApplication, strFileName, strMethod, strExceptionWriteFile, "txt");
            }
            catch (Exception e)
            {
                // Passes the failure on unchanged, like the other overload.
                throw;
            }
        }


    }
}
