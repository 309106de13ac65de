/*
 * Writes one engine record into the CHIN_ENGINE table. It updates the row when the engine number
 * already exists and inserts a new one otherwise. UpdateDatabase takes the field values from the
 * reader's mValueList hashtable and runs a keyed SELECT. MakeUpdate or MakeInsert then builds
 * positional-parameter SQL over the fixed column list and fills the command's parameter collection
 * in the same order. All three commands share the connection given to the constructor, which must
 * already be open when UpdateDatabase runs. Failures are written to the trace object and rethrown
 * wrapped in a new exception.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using MultiBase.Common;

namespace MultiDataUpdate
{
    public class EngineUpdate : IUpdater
    {
        private OleDbConnection mConn;
        private OleDbDataAdapter mDataAdapter;
        private TraceToFile mTrace;

        /// <summary>
        /// Column whose values have every "FPC-" occurrence removed before being stored, in both
        /// update and insert; for example, "FPC-12 FPC-34" becomes "12 34".
        /// </summary>
        private static string mEqStringColumn = "EQUIPMENT_STR";

        /// <summary>
        /// Key column: it is read from the value list, matched by the SELECT, placed in the
        /// UPDATE's WHERE clause and always written first by an INSERT.
        /// </summary>
        private static string mEngineKey = "ENGINE_NO";

        /// <summary>
        /// Every non-key column that may be written, in the order the SQL is built. Iterating this
        /// array instead of the hashtable keeps placeholder order and parameter order identical.
        /// Value-list keys not named here are ignored.
        /// </summary>
        private static string [] mEngineColumns = new string[]{
                                                  "DESCR"            
                                                  ,"DEV_STAGE"        
                                                  ,"PRD_CLS"          
                                                  ,"DEVPRDDESCR"      
                                                  ,"ORDER_CUST"       
                                                  ,"DEL_DAT"          
                                                  ,"IN_USE_DAT"       
                                                  ,"WARR_DAT"         
                                                  ,"MOUNT_PER"        
                                                  ,"CURVE"            
                                                  ,"POWERKW"          
                                                  ,"POWERHP"          
                                                  ,"TURBOKW"          
                                                  ,"TURBOHP"          
                                                  ,"RPM"              
                                                  ,"SPEED_DROP"       
                                                  ,"ENGINE_BASE"      
                                                  ,"ENGINE_TYPE"      
                                                  ,"POWER_CDE"        
                                                  ,"IM_CDE"           
                                                  ,"VARIANT_IM"       
                                                  ,"PUMP_CDE"         
                                                  ,"CLASS_ID"         
                                                  ,"TVC_NO"           
                                                  ,"TVC_DAT"          
                                                  ,"WARR_CDE"         
                                                  ,"WARR_CDE_TEXT"    
                                                  ,"WARR_PER"         
                                                  ,"WARR_DEL"         
                                                  ,"CLASS_CDE"        
                                                  ,"CATALOGUE_NO"     
                                                  ,"ECO_NO"           
                                                  ,"CREATED_BY"       
                                                  ,"POWER_STD_TEXT"   
                                                  ,"POWER_INF_TEXT"   
                                                  ,"INST_TEXT"        
                                                  ,"EQUIPMENT_STR"    
                                                  ,"TIMESTAMP"        
                                                  ,"CHUSER"           
                                                  ,"NATION_CDE"       
                                                  ,"Inv_date"          
                                                  ,"Class_soc"        
                                                  ,"Inst_cde"         
                                                  ,"Inst_name"        
                                                  ,"Inst_no"           
                                                  ,"Order_no_cust"    
                                                  ,"Order_no_fact"     
                                                  ,"Order_type"        
                                                  ,"Order_cust_name"  
                                                  ,"Distr_nation_cde" 
                                                  ,"Distr_name1"       
                                                  ,"Distr_name2"       
                                                  ,"Distr_name3"       
                                                  ,"Distr_name4"       
                                                  ,"Distr_name5"       
                                                  ,"Distr_no" 
                                              };
        /// <summary>
        /// Subset of columns whose values are cut to their first 10 characters before storing; each
        /// of them also appears in mEngineColumns, which is what lets the cut take effect.
        /// </summary>
        private static string [] mEngineTimeColumns = new string[]{
                                              "DEL_DAT"        
                                              ,"IN_USE_DAT" 
                                              ,"WARR_DAT"  
                                              ,"MOUNT_PER"  
                                              ,"TVC_DAT"  
                                              ,"Inv_date"   
                                              ,"TIMESTAMP"      
                                             };


        /// <summary>
        /// Write-only; set it before UpdateDatabase, since the catch block writes to it.
        /// </summary>
        public TraceToFile trace
        {
            set
            {
                mTrace = value;
            }
        }

        public EngineUpdate(OleDbConnection conn)
        {
            mConn = conn;
            InitAdapter();
        }
        /// <summary>
        /// The adapter only holds three commands on the shared connection; it is never filled or
        /// updated, and each command is run directly. The update and insert texts are rebuilt per
        /// record because the set of present columns varies.
        /// </summary>
        private void InitAdapter()
        {
            mDataAdapter = new OleDbDataAdapter();
            mDataAdapter.SelectCommand = new OleDbCommand();
            mDataAdapter.InsertCommand = new OleDbCommand();
            mDataAdapter.UpdateCommand = new OleDbCommand();

            mDataAdapter.SelectCommand.Connection = mConn;
            mDataAdapter.InsertCommand.Connection = mConn;
            mDataAdapter.UpdateCommand.Connection = mConn;

            mDataAdapter.SelectCommand.CommandText = "SELECT ENGINE_NO FROM CHIN_ENGINE WHERE ENGINE_NO = ?";
        }
        public void UpdateDatabase(XmlReader reader)
        {
            string sql=string.Empty;
            string engineno = string.Empty;
            try
            {
                Hashtable itemList = reader.mValueList;
                engineno = (string)itemList[mEngineKey];

                // Cleared on each call because the same command object is reused for every record.
                mDataAdapter.SelectCommand.Parameters.Clear();
                mDataAdapter.SelectCommand.Parameters.Add("@ENGINE_NO",OleDbType.Integer).Value = engineno;

                sql = mDataAdapter.SelectCommand.CommandText;
                // ExecuteScalar returns null when no row has this engine number, and that null
                // selects the insert branch.
                object current = mDataAdapter.SelectCommand.ExecuteScalar();
                
                bool applyUpdate = false;
                // Comparing as integers makes a key sent as "00123" match a stored 123. A
                // non-numeric engine number makes int.Parse throw, which ends in the catch block.
                if(current != null && int.Parse(current.ToString()) == int.Parse(engineno))
                {
                    applyUpdate = true;
                }

                if(applyUpdate)
                {
                    mDataAdapter.UpdateCommand.Parameters.Clear();
                    // MakeUpdate adds one parameter per present column; the key parameter is added
                    // after it returns because the WHERE placeholder comes last.
                    mDataAdapter.UpdateCommand.CommandText = MakeUpdate(itemList, mDataAdapter.UpdateCommand.Parameters);
                    sql=mDataAdapter.UpdateCommand.CommandText;

                    mDataAdapter.UpdateCommand.Parameters.Add("@ENGINE_NO",OleDbType.Integer).Value = itemList[mEngineKey];
                    mDataAdapter.UpdateCommand.ExecuteNonQuery();
                }
                else
                {
                    mDataAdapter.InsertCommand.Parameters.Clear();
                    // MakeInsert adds the key parameter itself, first, matching the leading
                    // placeholder.
                    mDataAdapter.InsertCommand.CommandText = MakeInsert(itemList, mDataAdapter.InsertCommand.Parameters);
                    sql=mDataAdapter.InsertCommand.CommandText;
                    mDataAdapter.InsertCommand.ExecuteNonQuery();
                }
            }
            catch(Exception exc)
            {
                // sql holds the last statement text assigned, so a failure in the SELECT logs the
                // select text and a failure in the write logs the generated UPDATE or INSERT. The
                // original exception becomes the inner exception.
                mTrace.write("Faild to treat: " + engineno + " Sql: " + sql);
                throw new Exception("Failed to update",exc);
            }
        }
        /// <summary>
        /// Builds an UPDATE naming only the columns present in the value list and appends their
        /// values as VarChar parameters in the same order. For a list holding ENGINE_NO, DESCR and
        /// RPM it returns "UPDATE CHIN_ENGINE SET [DESCR] = ?, [RPM] = ? WHERE ENGINE_NO = ? ",
        /// with DESCR then RPM added as parameters. Columns absent from the list keep their stored
        /// values.
        /// </summary>
        private string MakeUpdate(Hashtable itemList, OleDbParameterCollection parameters)
        {
            string mSql = "UPDATE CHIN_ENGINE SET ";
            bool first = true;
            foreach(string column in mEngineColumns)
            {
                if(itemList.ContainsKey(column))
                {
                    // A value that isn't a string throws InvalidCastException here, which surfaces
                    // through UpdateDatabase's catch.
                    string data = (string)itemList[column];

                    if(column == mEqStringColumn)
                    {
                        data = data.Replace("FPC-","");
                    }
                    bool patchIt = false;
                    // Linear lookup over the seven time columns; patchIt stays true once any of
                    // them matches.
                    foreach(string p in mEngineTimeColumns)
                    {
                        if(column == p)
                        {
                            patchIt = true;
                        }
                    }
                    if(patchIt)
                    {
                        // A 19-character value keeps characters 0 to 9, while a value shorter than
                        // 10 characters makes Substring throw ArgumentOutOfRangeException.
                        data = data.Substring(0,10);
                    }
                    // first decides whether a separating comma is needed, so the list never starts
                    // with one.
                    if(first)
                    {
                        mSql = mSql + "[" + column + "] = ?";
                        first = false;
                    }
                    else
                    {
                        mSql = mSql + ", [" + column + "] = ?";
                    }
                    // OleDb binds ? placeholders by position, not by the @ name, so this Add must
                    // stay in step with the placeholder appended above.
                    parameters.Add("@" + column, OleDbType.VarChar).Value = data;
                }
            }
            string final = mSql + " WHERE " + mEngineKey + " = ? ";
            return final ;
        }

        /// <summary>
        /// Builds the INSERT column list and VALUES list in parallel, starting both with the key.
        /// For ENGINE_NO, DESCR and RPM it returns "INSERT INTO CHIN_ENGINE (ENGINE_NO, [DESCR],
        /// [RPM])VALUES (?, ?, ?)", with parameters added in the order key, DESCR, RPM. Value
        /// handling matches MakeUpdate.
        /// </summary>
        private string MakeInsert(Hashtable itemList, OleDbParameterCollection parameters)
        {
            string first = "INSERT INTO CHIN_ENGINE (" + mEngineKey;
            string second = "VALUES (?";
            // The key is added before the loop so it binds to the first placeholder.
            parameters.Add("@ENGINE_NO", OleDbType.Integer).Value = itemList[mEngineKey];

            foreach(string column in mEngineColumns)
            {
                if(itemList.ContainsKey(column))
                {
                    string data = (string)itemList[column];

                    if(column == mEqStringColumn)
                    {
                        data = data.Replace("FPC-","");
                    }
                    bool patchIt = false;
                    foreach(string p in mEngineTimeColumns)
                    {
                        if(column == p)
                        {
                            patchIt = true;
                        }
                    }
                    if(patchIt)
                    {
                        data = data.Substring(0,10);
                    }
                    // Column name and placeholder are appended together so both lists keep the
                    // same length and order.
                    first = first + ", [" + column + "]";
                    second = second + ", ?";
                    parameters.Add("@" + column, OleDbType.VarChar).Value = data;
                }
            }
            first += ")";
            second += ")";

            string final = first +  second ;
            return final ;
        }
    }
}
