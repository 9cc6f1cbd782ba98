/*
 * Exports registry cases that match a SQL condition to a fixed-width text file, then builds a
 * per-year count report for the same selection. Extract joins the reportable-case condition to
 * year, state and follow-up flag filters and picks a data-use option from the install type, the
 * year range and an app setting. It then streams rows from ExtractData and lays each value into a
 * space-filled record at the positions NAACCRLayout gives. On the way, the suppression helpers
 * blank some items and the SSF writers place the collected site-specific items last. Output rolls
 * over to numbered files at a size cap and is joined afterwards by a shell copy. PrepareReport
 * then runs grouped count queries against the same condition to fill the report dataset.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Configuration;

using ADOX;
using System.Data.OleDb;

using TaldaDor.Database;
using TaldaDor.Utilities;
using TaldaDor.Entity;
using TaldaDor.CSInterop;
using TaldaDor.CRSPlus.Forms.Classes;

namespace TaldaDor.CRSPlus.Forms.Classes
{
    /// <summary>
    /// A caller sets the public properties, at least RegistryDB, NAACCRLayout, the years, state,
    /// record type and registry ID, and then calls Extract. Extract reads them, replaces
    /// DataUseOption, and writes SQL and ExtractedRecords back.
    /// </summary>
    public class NPCRExtract
    {
        #region Public Properties
        /// <summary>
        /// Compared with DxState in the WHERE clause after its single quotes are doubled. Null is
        /// treated as an empty string there, but the report parameter receives the property
        /// unchanged.
        /// </summary>
        public string StateofResidence { get; set; }
        /// <summary>
        /// Together with DiagnosisYearTo, this bounds the first four characters of DxDate
        /// inclusively. A range of exactly 2011 to 2011 also selects data-use options 3 or 4, and
        /// PrepareReport makes one report row per year in the range.
        /// </summary>
        public int DiagnosisYearFrom { get; set; }
        public int DiagnosisYearTo { get; set; }
        /// <summary>
        /// Written into the slot of layout item 30 of every record after the field loop, so it
        /// overrides any value read from the data for that item.
        /// </summary>
        public int RegistryType { get; set; }
        /// <summary>
        /// Written into the slot of layout item 40 of every record after the field loop.
        /// </summary>
        public string RegistryID { get; set; }
        /// <summary>
        /// Each of the three Include flags sets one bit of the FupUnusual mask in Extract. A set
        /// flag removes the records carrying that bit; it does not add records.
        /// </summary>
        public bool IncludeVA { get; set; }
        public bool IncludeOutOfState { get; set; }
        public bool IncludeHIPAA { get; set; }
        /// <summary>
        /// "C" selects the confidential record length and any other value the incidence length. The
        /// value itself is written into item 10 and passed to the report as both record type and
        /// version.
        /// </summary>
        public string OutputRecordType { get; set; }
        public RegistryData RegistryDB { get; set; }
        /// <summary>
        /// Keyed by item number. Each entry supplies a 1-based start, a length, a column short
        /// name, a justification flag and table markers. Items 10, 30, 40 and 50 must be present,
        /// as must every SSFValues key that a writer touches, or the dictionary indexer throws.
        /// </summary>
        public Dictionary<int, NAACCRDictionaryItem> NAACCRLayout { get; set; }
        /// <summary>
        /// Assigned only after the record loop ends without an exception, so a failed run leaves
        /// the previous value.
        /// </summary>
        public int ExtractedRecords { get; set; }
        /// <summary>
        /// Copied from ExtractData after the data query is issued, so the caller can see the
        /// statement that produced the file.
        /// </summary>
        public string SQL { get; set; }
        public Catalog ReportsCatalog { get; set; }
        public OleDbConnection ReportsConnection { get; set; }
        /// <summary>
        /// Any value a caller assigns is replaced inside Extract, which derives it from the install
        /// type, the year range and the ExtractType app setting.
        /// </summary>
        public int DataUseOption { get; set; }
        /// <summary>
        /// Read by all three suppression methods for the twelve items 1200 through 1251. When
        /// false, those items stay blank in every mode.
        /// </summary>
        public bool IncludeRxDates { get; set; }
        #endregion //Public Properties

        /// <summary>
        /// When true, Extract and WriteSSFs append trace lines to extract.log. Extract sets it to
        /// false at the start of every run.
        /// </summary>
        private bool _debug = false;
        private DataTable dtCSSSFOptions;

        #region Methods
        /// <summary>
        /// Returns true once the report viewer is shown. Failures inside the two try blocks are
        /// logged or wrapped as TaldaDorException. The re-release check and CombineFiles run
        /// outside them, so their plain exceptions reach the caller as they are.
        /// </summary>
        public bool Extract(string OutputFileName)
        {
            // Holds the last checkpoint reached. The catch blocks log it with the counters, so a
            // failure can be placed between two numbered steps.
            int trace = 0;
            int FileExcludeOptions = 0;
            // Builds a bit mask tested against FupUnusual. For example, IncludeOutOfState plus
            // IncludeVA gives 0x5, and only rows where FupUnusual & 5 is 0 are selected.
            if (IncludeOutOfState) FileExcludeOptions |= 0x1;
            if (IncludeHIPAA) FileExcludeOptions |= 0x2;
            if (IncludeVA) FileExcludeOptions |= 0x4;

            // Byte cap per output file. Dividing it by the record length gives the records per
            // file; a 1000-character record, for example, gives 7,792,400.
            long MaxFileSize = 7792400000L;
            int FileNumber = 1;

            // The returned condition is fully parenthesized, so the AND clauses appended below
            // apply to the whole reportable test.
            string ReportableCondition = SelectReportableCondition();
            // Doubling single quotes lets a state value that contains an apostrophe still form a
            // valid SQL literal.
            string State = (StateofResidence ?? string.Empty).Replace("'", "''");
            // ExtractData shares this registry database, its control connection and the same
            // layout dictionary, so field numbers and column names line up with the reader it
            // returns.
            ExtractData ed = new ExtractData() { RegistryDB = this.RegistryDB, ControlConnection = this.RegistryDB.ControlConnection,
                                                 NAACCRLayout = this.NAACCRLayout};
            string SelectCondition = "";
            if (FileExcludeOptions != 0)
            {                    
                // Checked only when at least one flag bit is used. The exception is thrown before
                // the wait form exists and outside the try, so it is neither logged nor wrapped.
                if (!ed.HasValidRereleaseFlag())
                {
                    throw new Exception("Invalid re-release flag values found in MedicalSum.FupUnusual field. You cannot use any of the no-release options. Please uncheck all no-release options and try again.");
                }
                // Years are compared as four-character strings, which orders correctly because
                // both sides are four digits.
                SelectCondition = ReportableCondition +
                    " AND (substring(DxDate,1,4) >= '" + DiagnosisYearFrom.ToString() +
                    "' AND substring(DxDate,1,4) <= '" + DiagnosisYearTo.ToString() +
                    "' AND DxState = '" + State +
                    "')  AND (medicalsum.FupUnusual & " + FileExcludeOptions + " = 0)";
            }
            else
            {
                SelectCondition = ReportableCondition +
                      " AND (substring(DxDate,1,4) >= '" + DiagnosisYearFrom.ToString() +
                      "' AND substring(DxDate,1,4) <= '" + DiagnosisYearTo.ToString() +
                      "' AND DxState = '" + State + "') ";
            }

            // These counters and names are declared outside the try so the catch blocks can log
            // how far the run got.
            int ExtractCount = 0;
            SqlDataReader dr = null;
            WaitForm waitform = new WaitForm();
            StreamWriter sw = null;
            int TotalRecords = 0;
            int FileRecordMax = 0;
            string TempFileName = OutputFileName;

            _debug = false; //Set this to true if generating each extract for each diagnosis year when runing on PROD 
            try
            {
                trace = 1;
                // Precedence from lowest to highest: the default of 1; a CER install gives 2,
                // narrowed to 4 for a 2011-only range; a PCOR install then gives 3 for 2011-only
                // and 2 otherwise; a nonzero ExtractType setting overrides all of these. For
                // example, a PCOR install extracting 2010 to 2011 ends at 2.
                DataUseOption = 1;

                if (ed.IsCERInstall())
                    DataUseOption = 2;

                if (DataUseOption == 2)
                {
                    if (DiagnosisYearFrom == 2011 && DiagnosisYearTo == 2011)
                        DataUseOption = 4;
                }

                if (ed.IsPCORInstall())
                {
                    if (DiagnosisYearFrom == 2011 && DiagnosisYearTo == 2011)
                        DataUseOption = 3;
                    else
                        DataUseOption = 2;
                }

                if (_debug)
                {
                    Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                    mlog.Write("DataUseOption = " + DataUseOption);                    
                }

                // A setting of zero means no override. A non-numeric setting makes int.Parse
                // throw, and the general catch logs and wraps it.
                if (ConfigurationManager.AppSettings["ExtractType"] != null && int.Parse(ConfigurationManager.AppSettings["ExtractType"])!=0)
                {
                    DataUseOption = int.Parse(ConfigurationManager.AppSettings["ExtractType"]);
                }

                if (_debug)
                {
                    Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                    mlog.Write("DataUseOption after reading app.config= " + DataUseOption);
                }
                trace = 2;

                // The option is handed to ExtractData before the field list or any data query is
                // requested from it.
                ed.DataUse = DataUseOption;
                // The field list arrives as one comma-separated string. int.Parse later accepts
                // surrounding spaces, but an empty entry, such as from a trailing comma, throws
                // inside the loop.
                string[] extractfields = ed.GetExtractFieldNumbers(1, DataUseOption).Split(new char[] { ',' });      
                
                if (_debug)
                {
                    Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                    mlog.Write("Extract fields = " + ed.GetExtractFieldNumbers(1, DataUseOption));
                }

                trace = 3;
                if (_debug)
                {
                    Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                    mlog.Write("extractfields, length = " + extractfields.Length);
                }

                if (DataUseOption > 1)
                {
                    dtCSSSFOptions = ed.GetCSSSFOptions();
                    if (_debug)
                    {
                        Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                        mlog.Write("dtCSSFOptions.Records.Count = " + dtCSSSFOptions.Rows.Count.ToString());
                    }
                }
                
                trace = 4;
                // The wait form is shown before the count query so the user sees activity while
                // selection runs.
                waitform.Show();
                waitform.Message = "Selecting records to extract ..."; waitform.Refresh();
                trace = 5;

                //Get the total count of records to be processed
                TotalRecords = ed.GetConsolidatedRecordsCount(1, SelectCondition);
                trace = 6;            
                if (_debug)
                {
                    Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                    mlog.Write("totalrecords = " + TotalRecords);                    
                }
                // The total comes from a separate count query run before this reader opens. It
                // only sets the progress maximum and appears in failure logs; the loop reads until
                // the reader is exhausted.
                dr = ed.GetConsolidatedData(1, SelectCondition);

                if (_debug)
                {
                    Logger mlog = new Logger(Program.GetAppPath() + "\\extract.log");
                    mlog.Write("where = " + SelectCondition);
                }
                trace = 7;
                SQL = ed.SQL;

                int RecordMaxLen = 0;
                // Every record is exactly this long before its values are laid in, and the length
                // also fixes how many records fit under the byte cap.
                if (OutputRecordType == "C")
                    RecordMaxLen = (int)NAACCRRecordLength.Confidential;
                else
                    RecordMaxLen = (int)NAACCRRecordLength.Incidence;

                StringBuilder record = new StringBuilder(new string(' ', RecordMaxLen));
                // Integer division rounds down, so a file never holds a partial record's worth of
                // the cap.
                FileRecordMax = (int)(MaxFileSize / RecordMaxLen);
                waitform.MaxVal = TotalRecords;
                waitform.Message = "Extracting records ...";
                trace = 8;
                
                // SchemaCount bounds the schema numbers accepted in the loop; anything outside
                // 1..SchemaCount leaves the schema name empty.
                int SchemaCount = CS.CStage_get_number_of_schemas();
                int SchemaNumber = 0;
                trace = 9;

                // Collects the record's site-specific items instead of writing them in the field
                // loop; WriteSSFs or WriteNonCERSSFs places them afterwards. Values are not reset
                // between records, but the field list is the same for every record, so each key
                // reached is overwritten every time. Keys never reached keep the empty string and
                // are written as spaces, or as nines where WriteSSFs substitutes them.
                Dictionary<int, string> SSFValues = new Dictionary<int, string>();
                SSFValues.Add(2880,""); 
                SSFValues.Add(2890, ""); 
                SSFValues.Add(2900, "");
                SSFValues.Add(2910, ""); 
                SSFValues.Add(2920, ""); 
                SSFValues.Add(2930, "");
                SSFValues.Add(2861, ""); 
                SSFValues.Add(2862, ""); 
                SSFValues.Add(2863, ""); 
                SSFValues.Add(2864, ""); 
                SSFValues.Add(2865, ""); 
                SSFValues.Add(2866, ""); 
                SSFValues.Add(2867, ""); 
                SSFValues.Add(2868, ""); 
                SSFValues.Add(2869, ""); 
                SSFValues.Add(2870, ""); 
                SSFValues.Add(2871, ""); 
                SSFValues.Add(2872, ""); 
                SSFValues.Add(2873, ""); 
                SSFValues.Add(2874, ""); 
                SSFValues.Add(2875, ""); 
                SSFValues.Add(2876, ""); 
                SSFValues.Add(2877, ""); 
                SSFValues.Add(2878, ""); 
                SSFValues.Add(2879, "");

                // This StreamWriter constructor overwrites an existing file and writes UTF-8
                // without a byte-order mark.
                sw = new StreamWriter(TempFileName);
                trace = 10;
                while (dr.Read())
                {
                    // The test runs before ExtractCount is incremented. With FileRecordMax = N,
                    // the first file receives N + 1 records before the switch, and each later file
                    // receives N.
                    if (ExtractCount > (FileNumber*FileRecordMax))
                    {
                        sw.Flush();
                        sw.Close();

                        FileNumber++;
                        // Later parts are named by appending _2, _3 and so on to the base name;
                        // CombineFiles expects these names.
                        TempFileName = OutputFileName + "_" + FileNumber;
                        sw = new StreamWriter(TempFileName);
                        
                        // Unlike the debug traces, each rollover is always logged.
                        Logger log4 = new Logger(Program.GetAppPath() + "\\extract.log");
                        log4.Write("Started new file - " + TempFileName);                        
                    }

                    // A fresh all-space buffer per record keeps values from the previous record
                    // out of any slot that this record skips or suppresses.
                    record = new StringBuilder(new string(' ', RecordMaxLen));
                    ExtractCount++;
                    string dxdate = dr["dxdate"].ToString();
                    string PSite = dr["psite"].ToString();
                    string HistTypeICDO3 = dr["histtypeicdo3"].ToString();
                    string SchemaName = "";

                    // The schema lookup runs only when both site and histology are non-blank.
                    // Otherwise SchemaNumber is set to 0, which fails the range test below.
                    if (PSite.Trim().Length > 0 && HistTypeICDO3.Trim().Length>0)
                    {
                         SchemaNumber = CS.CStage_get_schema_number(PSite, HistTypeICDO3, new string(' ', 20));
                    }
                    else
                    {
                         SchemaNumber = 0;
                    }

                    // When PSite or histology is blank, the record has no schema.
                    if (SchemaNumber > 0 & SchemaNumber <= SchemaCount)
                    {
                        // When no valid schema is found, SchemaName stays empty. Schema-specific
                        // rules then never match, and SuppressCER2011Item suppresses its
                        // schema-limited items.
                        SchemaName = CS.GetSchemaName(SchemaNumber);
                    }                  

                    // Fields are filled in list order, so if two items shared positions, the later
                    // one in the list would win.
                    foreach (string extractfield in extractfields)
                    {                       
                        // Converts the list entry to an item number; a blank or non-numeric entry
                        // throws here and aborts the whole extract.
                        int ExtractFieldNumber = int.Parse(extractfield);

                        if (NAACCRLayout.ContainsKey(ExtractFieldNumber))
                        {
                            // Only items tied to the patient or medical tables are read from the
                            // row. All other layout items stay as spaces unless set after the
                            // loop.
                            if (NAACCRLayout[ExtractFieldNumber].ItemPatientTable > 0 || NAACCRLayout[ExtractFieldNumber].ItemMedicalTable > 0)
                            {
                                // Only the start is checked against the record length. An item
                                // that starts inside the record but runs past its end makes Remove
                                // throw ArgumentOutOfRangeException.
                                if (NAACCRLayout[ExtractFieldNumber].ItemStart <= RecordMaxLen)
                                {
                                    string ColName = NAACCRLayout[ExtractFieldNumber].ItemShortName;
                                    // The short name must be a column of the data query or the
                                    // reader indexer throws. A NULL column becomes an empty string
                                    // through DBNull.ToString.
                                    string ColVal = dr[ColName].ToString();
                                    int ItemLen = NAACCRLayout[ExtractFieldNumber].ItemLength;
                                    int ItemStart = NAACCRLayout[ExtractFieldNumber].ItemStart - 1;

                                    // Right-justified items are zero-filled on the left; for
                                    // example, "7" in a 3-wide item becomes "007". PadLeft never
                                    // shortens a value that is already longer.
                                    if (NAACCRLayout[ExtractFieldNumber].ItemJustification == "Y")
                                        ColVal = ColVal.PadLeft(ItemLen, '0');

                                    // For histology 9421, item 523 is forced to "3" whatever the
                                    // row holds. This runs after zero-padding, so the single
                                    // character is padded with spaces on insert.
                                    if (HistTypeICDO3 == "9421" && ExtractFieldNumber == 523)
                                        ColVal = "3";

                                    // Site-specific keys skip every suppression check here; their
                                    // output is decided only by the SSF writers.
                                    if (SSFValues.ContainsKey(ExtractFieldNumber))
                                    {
                                        SSFValues[ExtractFieldNumber] = ColVal;
                                    }
                                    else
                                    {
                                        // Suppression rules differ by mode: option 1 uses the
                                        // non-CER set, option 2 the full CER set, and options 3
                                        // and 4 the 2011 set. A skipped item leaves its slot
                                        // blank. DxDate must start with four digits, or the year
                                        // parse throws.
                                        if (DataUseOption == 1 && SuppressNonCERItem(ExtractFieldNumber,int.Parse(dxdate.Substring(0,4)), SchemaName, PSite))
                                            continue;
                                        
                                        // The trace below logs the value that was dropped.
                                        if (DataUseOption==2 && SuppressCERAllItem(ExtractFieldNumber, int.Parse(dxdate.Substring(0, 4)), SchemaName, PSite))
                                        {
                                            if (_debug)
                                            {
                                                Logger log5 = new Logger(Program.GetAppPath() + "\\extract.log");
                                                log5.Write("SuppressCERAllItem, skipping " + ExtractFieldNumber.ToString() + " value = " + ColVal);
                                            }
                                            continue;
                                        }
                                          
                                        // Options 3 and 4 share one rule set, which has no year
                                        // tests of its own.
                                        if (DataUseOption == 4 || DataUseOption == 3)
                                        {
                                            if (SuppressCER2011Item(ExtractFieldNumber, int.Parse(dxdate.Substring(0, 4)), SchemaName, PSite))
                                            {
                                                if (_debug)
                                                {
                                                    Logger log5 = new Logger(Program.GetAppPath() + "\\extract.log");
                                                    log5.Write("SuppressCER2011Item, skipping " + ExtractFieldNumber.ToString() + " value = " + ColVal);
                                                }
                                                continue;
                                            }       
                                        }
                                    
                                        // Removing ItemLen characters and inserting ItemLen
                                        // characters keeps the record length fixed. PadRight
                                        // widens short values, but a value longer than ItemLen is
                                        // inserted whole and shifts every later position.
                                        record.Remove(ItemStart, ItemLen);
                                        record.Insert(ItemStart, ColVal.PadRight(ItemLen));
                                    }                                    
                                }
                            }
                        }
                    }
                    trace = 11;
                    // The header items are written after the field loop so they override anything
                    // the data placed in those slots.
                    record.Remove(NAACCRLayout[50].ItemStart - 1, NAACCRLayout[50].ItemLength);
                    record.Insert(NAACCRLayout[50].ItemStart - 1, "160"); //Version 1.6
                    trace = 12;
                    record.Remove(NAACCRLayout[30].ItemStart - 1, NAACCRLayout[30].ItemLength);
                    record.Insert(NAACCRLayout[30].ItemStart - 1, RegistryType); //Registry Type
                    trace = 13;
                    record.Remove(NAACCRLayout[40].ItemStart - 1, NAACCRLayout[40].ItemLength);
                    record.Insert(NAACCRLayout[40].ItemStart - 1, RegistryID); //Registry ID
                    trace = 14;
                    record.Remove(NAACCRLayout[10].ItemStart - 1, NAACCRLayout[10].ItemLength);
                    record.Insert(NAACCRLayout[10].ItemStart - 1, OutputRecordType); //NAACCR Record Type
                    trace = 15;

                    // Modes above 1 write every collected site-specific item, with nine-fill for
                    // certain schema and key pairs. Mode 1 writes only the pairs listed per schema
                    // in WriteNonCERSSFs.
                    if (DataUseOption > 1)
                    {
                        if (_debug)
                        {
                            Logger log5 = new Logger(Program.GetAppPath() + "\\extract.log");
                            log5.Write("SSFValues count = " + SSFValues.Count.ToString());
                        }

                        //Site Specific Factors for Extract
                        WriteSSFs(record, SchemaName, SSFValues, dxdate.Substring(0,4));
                    }                        
                    else
                    {
                        WriteNonCERSSFs(record, SchemaName, SSFValues, dxdate.Substring(0, 4));
                    }

                    trace = 16;
                    // The progress value is capped below the total, and the form is repainted only
                    // every 1000 records to keep the loop fast.
                    if (ExtractCount < TotalRecords) waitform.Val = ExtractCount;
                    if (ExtractCount % 1000 == 0) waitform.Refresh();
                    // WriteLine appends the platform line terminator after the fixed-width record.
                    sw.WriteLine(record.ToString());    
                    trace = 17;
                }
            }
            catch (TaldaDorException rpx)
            {
                // The log captures the counters, the part file in use and the trace checkpoint
                // before the wait form closes.
                Logger log = new Logger(Program.GetAppPath() + "\\extract.log");
                log.Write("\r\n" + rpx.Message + "\r\nRecords = " + ExtractCount + "\r\nMaxFileSize = " + MaxFileSize + 
                    "\r\nTotalRecords = " + TotalRecords + "\r\nRecords per File = " + FileRecordMax + 
                    "\r\nCurrent File = " + TempFileName + "\r\n Trace = " + trace);
                waitform.Close();
                // ToString keeps the inner exception's stack trace in the rethrown message.
                throw new TaldaDorException("NPCRExtract", "Extract", rpx.ToString());
            }
            catch (System.Exception ex)
            {
                Logger log2 = new Logger(Program.GetAppPath() + "\\extract.log");
                log2.Write("\r\n" + ex.Message + "\r\nRecords = " + ExtractCount + "\r\nMaxFileSize = " + MaxFileSize + 
                    "\r\nTotalRecords = " + TotalRecords + "\r\nRecords per File = " + FileRecordMax + 
                    "\r\nCurrent File = " + TempFileName + "\r\n Trace = " + trace);
                waitform.Close();
                throw new TaldaDorException("NPCRExtract", "Extract", ex.ToString());
            }
            finally
            {
                // The finally block runs on both success and failure, before any exception leaves
                // the method, so the reader and the current part file are always flushed and
                // closed.
                if (dr != null) dr.Close();
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                }
            }
            // Reached only when the loop completed; ExtractCount equals the total lines written
            // across all part files.
            ExtractedRecords = ExtractCount;
            trace = 18;
            if (FileNumber > 1)
            {
                // CombineFiles starts the concatenation and returns without waiting, so the report
                // is prepared while the copy may still be running.
                CombineFiles(OutputFileName, FileNumber);                
                waitform.Message = "Extaction complete. Preparing reports... \r\nSince multiple files were created\r\n" +
                              "                              the extract output file may not be available until concatenation completes. You will\r\n" +
                              "                              see a DOS window open when contatenation starts and will close automatically when concatenation completes."; waitform.Refresh();
            }
            else
            {
                waitform.Message = "Extaction complete. Preparing report ..."; waitform.Refresh();
            }

            trace = 19;
            try
            {
                // Typed dataset that the viewer binds to, with the per-year table and one
                // parameters row.
                NPCRExtractReportDataSet ds = new NPCRExtractReportDataSet(); //This is the reports dataset

                string From = string.Empty;
                // The same SelectCondition is reused so the report counts match the extract
                // filter, including the year, state and flag bits. From is filled with the join
                // clause and passed back.
                PrepareReport(ref From, SelectCondition, ds.ReportTable);

                trace = 20;
                NPCRExtractReportDataSet.ParametersRow paramRow = ds.Parameters.NewParametersRow();
                // Null when the RegistryName app setting is absent.
                paramRow.RegistryName = System.Configuration.ConfigurationManager.AppSettings["RegistryName"];
                paramRow.NAACCRVersion = this.OutputRecordType;
                paramRow.RecordType = this.OutputRecordType;
                paramRow.FileName = OutputFileName;                
                // Produces text such as "2010 - 2012".
                paramRow.DateRange = this.DiagnosisYearFrom + " - " + this.DiagnosisYearTo;
                paramRow.StateIncl = StateofResidence;
                ds.Parameters.Rows.Add(paramRow);

                // The viewer receives the filled dataset before it is shown.
                ExtractReportViewer ev = new ExtractReportViewer();
                ev.ReportData = ds;
                ev.Show();
                trace = 21;
                waitform.Close();
                return true;
            }           
            catch (TaldaDorException rpx)
            {                
                waitform.Close();
                // Only the message is kept here, unlike the extract phase, which wraps the full
                // exception text.
                throw new TaldaDorException("NPCRExtract", "Extract", rpx.Message);
            }
            catch (System.Exception ex)
            {
                waitform.Close();
                throw new TaldaDorException("NPCRExtract", "Extract", ex.Message);
            }
        }

        /// <summary>
        /// Joins the part files back into BaseFile with a shell copy.
        /// </summary>
        private void CombineFiles(string BaseFile, int FileCount)
        {
            string catArguments = string.Empty;
            if (FileCount == 2)
            {
                // Binary-mode copy appends the parts in order onto the base file itself. For
                // BaseFile out.txt and two files, the command is copy /b "out.txt" + "out.txt_2"
                // "out.txt", so out.txt_2 is left in place afterwards.
                catArguments = "copy /b \"" + BaseFile + "\" + \"" + BaseFile + "_2\" \"" + BaseFile + "\"";
            }
            else if (FileCount == 3)
            {
                catArguments = "copy /b \"" + BaseFile + "\" + \"" + BaseFile + "_2\" + \"" + BaseFile + "_3\" \"" + BaseFile + "\"";
            }

            Logger log3 = new Logger(Program.GetAppPath() + "\\extract.log");
            // The exact command line is logged before it runs.
            log3.Write("Combining files with arguments: " + catArguments);
            try
            {
                log3.Write("before running DOS command.");
                // cmd /C runs the command and closes its window when done. Process.Start returns
                // as soon as the process starts, so only a failure to launch reaches the catch
                // below.
                ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", "/C " + catArguments);
                processInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                Process.Start(processInfo);
            }
            catch (System.Exception ex)
            {
                // Rethrown as a plain Exception; since Extract calls this outside its try blocks,
                // the caller receives it unwrapped.
                throw new Exception("Error occurred when combining files.\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when an item must be left blank in mode 1. The else-if chain stops at the
        /// first branch whose whole condition is true. An item whose year test fails falls through
        /// to later branches; for example, item 145 in 2015 matches none and is kept.
        /// </summary>
        private bool SuppressNonCERItem(int ItemNum, int DxYear, string schemaname, string siterange)
        {
            bool returnval = false;
            // Item 145 is blanked for diagnosis years before 2014; for example, a 2013 case leaves
            // it as spaces.
            if (ItemNum == 145 && DxYear < 2014)
            {
                returnval = true;
            }
            else if (ItemNum == 501 && DxYear < 2012)
            {
                returnval = true;
            }
            else if (ItemNum == 910 || ItemNum == 970)
            {
                // Items 910 and 970 survive only for 1995 through 2013; a 2014 case blanks them
                // and a 2010 case keeps them.
                if (DxYear < 1995 || DxYear > 2013)
                {
                    returnval = true;
                }
            }
            else if (ItemNum == 1790 & DxYear > 2005)
            {
                // Items 1790 and 1791 split at 2006: 1790 is kept through 2005 and 1791 from 2006
                // on, so a record carries at most one of them.
                returnval = true;
            }
            else if (ItemNum == 1791 & DxYear < 2006)
            {
                returnval = true;
            }
            else if (ItemNum == 820 || ItemNum == 830)
            {
                // Items 820 and 830 are blanked for 1995 through 2011 unless the primary site
                // passes ExistsInList against "C180-C209". Other years always keep them.
                if (DxYear >= 1995 && DxYear <= 2011 && !siterange.ExistsInList("C180-C209"))
                {
                    returnval = true;
                }
            }
            else if ((ItemNum.ToString().ExistsInList("2800, 2810, 2820, 2830, 2840, 2850, 2860, 2935, 2936, 2937, 3000, 3020, 3430, 3769") && DxYear < 2004))
            {
                // This list is blanked only for years before 2004.
                returnval = true;
            }
            else if (ItemNum.ToString().ExistsInList("1200,1201,1210,1211,1220,1221,1230,1231,1240,1241,1250,1251") && !IncludeRxDates)
            {
                // The twelve items 1200 through 1251 depend only on IncludeRxDates here, with no
                // year limit.
                returnval = true;
            }

            return returnval;
        }

        /// <summary>
        /// The rule set Extract uses for data-use options 3 and 4. It has no year tests, and the
        /// same true-means-blank contract as the other suppression methods.
        /// </summary>
        private bool SuppressCER2011Item(int ItemNum, int DxYear, string schemaname, string siterange)
        {
            bool returnval = false;

            if (ItemNum == 820 || ItemNum == 830)
            {
                // The site test here applies in every year, not only within 1995 to 2011 as in the
                // other two rule sets.
                if (!siterange.ExistsInList("C180-C209"))
                {
                    returnval = true;
                }
            }
            else if (ItemNum.ToString().ExistsInList("940,950,960,970,980,1060"))
            {
                // The schema comparison ignores case through ToLower. An empty schema name fails
                // both tests, so these items are blanked for records without a schema.
                if (schemaname.ToLower() != "breast" && schemaname.ToLower() != "rectum")
                    returnval = true;       
            }
            else if (ItemNum.ToString().ExistsInList("1200,1201,1210,1211,1220,1221,1230,1231,1240,1241,1250,1251") && !IncludeRxDates)
            {
                // Same twelve items as in the other rule sets, gated only by IncludeRxDates.
                returnval = true;
            }

            return returnval;
        }

        /// <summary>
        /// Suppress NAACCR Field or Site Specific Item
        /// </summary>
        /// <param name="ItemNum"></param>
        /// <param name="DxYear"></param>
        /// <param name="schemaname"></param>
        /// <returns></returns>
        private bool SuppressCERAllItem(int ItemNum, int DxYear, string schemaname, string siterange)
        {
            // Mode-2 rules, evaluated as a first-match else-if chain that returns true for items
            // to blank.
            bool returnval = false;
            //NAACCR Fields
            if (ItemNum == 145 && DxYear < 2014)
            {
                returnval = true;
            }
            else if (ItemNum.ToString().ExistsInList("1200,1201,1210,1211,1220,1221,1230,1231,1240,1241,1250,1251"))
            {
                // Stricter than mode 1: even with IncludeRxDates set, these items are blanked for
                // years before 2012.
                if (!IncludeRxDates)
                    returnval = true;
                else if (DxYear < 2012)
                    returnval = true;
            }
            else if (ItemNum == 910 || ItemNum == 970)
            {
                // Same 1995 to 2013 window as in SuppressNonCERItem.
                if (DxYear < 1995 || DxYear > 2013)
                    returnval = true;
            }
            else if (ItemNum == 1790 & DxYear > 2005)
            {
                // Same 2006 split between items 1790 and 1791 as in the mode-1 rules.
                returnval = true;
            }
            else if (ItemNum == 1791 & DxYear < 2006)
            {
                returnval = true;
            }
            else if (ItemNum == 820 || ItemNum == 830)
            {
                if (DxYear >= 1995 && DxYear <= 2011)
                {
                    // For 1995 through 2011, the site must pass ExistsInList against "C180-C209"
                    // to keep these items.
                    if (!siterange.ExistsInList("C180-C209"))
                    {
                        returnval = true;
                    }
                }
            }
            else if (ItemNum.ToString().ExistsInList("2800, 2810, 2830, 2840, 2850, 2860, 2935, 2936, 2937, 3000, 3020,3430,3769") && DxYear < 2004)
            {
                // This list omits 2820, which the mode-1 list includes, so 2820 is kept in every
                // year here.
                returnval = true;
            }
            else if (ItemNum.ToString().ExistsInList("270, 280, 290, 300, 310, 320, 330, 501, 1430, 1460,\r\n" +
                       "                       1182, 3110, 3120, 3130, 3140, 3150, 3160, 3161, 3162, 3163, 3164, 3400, 3402, 3410, 3412, 3420, 3422") && DxYear < 2012)
            {
                // Everything in this multi-line list is blanked for years before 2012; a 2011
                // case, for example, loses all of these items.
                returnval = true;
            }
            else if (ItemNum.ToString().ExistsInList("9960,9961,9965,9966,9967,9968,9970") && DxYear < 2011)
            {
                // These items are blanked only for years before 2011.
                returnval = true;
            }

            return returnval;
        }

        /// <summary>
        /// Mode-1 site-specific writer. A collected value is written only for the schema and key
        /// pairs tested below; every other key keeps the spaces of the fresh record. DxYear must be
        /// numeric, because the Prostate test parses it for every key.
        /// </summary>
        private void WriteNonCERSSFs(StringBuilder bldr, string schema, Dictionary<int, string> SSFs, string DxYear)
        {
            foreach(KeyValuePair<int, string> e in SSFs)
            {                
                // Key 2879 is written for every schema, including records with no schema.
                if (e.Key == 2879)
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                // Each schema test writes the value padded to the item length, in the same
                // remove-then-insert form as the main loop.
                if ((schema == "Brain" & e.Key == 2880))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                // Breast writes eight keys. For example, a Breast record's key 2890 is written,
                // while its key 2870 stays blank.
                if ((schema == "Breast" & e.Key.ToString().ExistsInList("2880, 2890, 2862, 2863, 2865, 2867, 2868, 2869")))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                if ((schema == "CNSOther" & e.Key == 2880))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                if ((schema == "CorpusAdenosarcoma" & e.Key == 2890))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                if ((schema == "CorpusCarcinoma" & e.Key == 2890))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                if ((schema == "CorpusSarcoma" & e.Key == 2890))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                if ((schema == "IntracranialGland" & e.Key == 2880))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }
                if ((schema == "Lung" & e.Key == 2880))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }

                if ((schema == "Pleura" & e.Key == 2880))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }
                // Prostate always writes key 2900. Keys 2880, 2862 and 2864 are written only for
                // diagnosis years from 2011; a 2010 Prostate case gets only 2900 and 2879.
                if ((schema == "Prostate" & (e.Key.ToString().ExistsInList("2880, 2862, 2864") & int.Parse(DxYear) >= 2011)) || schema == "Prostate" & e.Key == 2900)
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }
                if ((schema == "Retinoblastoma" & e.Key == 2880))
                {
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                }
            }
        }

        /// <summary>
        /// Writer for modes above 1. It writes every key of the dictionary, replacing certain
        /// schema and key pairs with nines from 2004 on.
        /// </summary>
        private void WriteSSFs(StringBuilder bldr, string schema, Dictionary<int, string> SSFs, string DxYear)
        {
            if (DataUseOption > 1)
            {
                //Write the NAACCR fields that are not site specific or reporting facility
                foreach (KeyValuePair<int, string> e in SSFs)
                {
                    // Before 2004, no pair is replaced, so every key is written from the collected
                    // value.
                    if (int.Parse(DxYear) >= 2004)
                    {
                        if ((e.Key == 2880 && (schema == "KaposiSarcoma" || schema == "Lymphoma" || schema == "LymphomaOcularAdnexa")) ||
                            (e.Key == 2865 && schema == "SkinEyelid") ||
                            (e.Key == 2876 && (schema == "MerkelCellPenis" || schema == "MerkelCellScrotum" || schema == "MerkelCellSkin" || schema == "MerkelCellVulva")))
                        {
                            //Suppress these site specific factors but for the cases in the drop down options in the CSSchemaModel.xml load the default string in the extract.
                            string empty = new string('9', NAACCRLayout[e.Key].ItemLength);
                            // The nine-fill matches the item length; for a 3-wide item, for
                            // example, the slot becomes "999".
                            bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                            bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, empty);
                            if (_debug)
                            {
                                Logger log5 = new Logger(Program.GetAppPath() + "\\extract.log");
                                
                                log5.Write("Item = " + e.Key.ToString()+ " for Schema = " + schema + " was suppressed and defaulted to " + empty);
                                
                            }
                            continue;
                        }

                    }

                    // Every key not replaced above gets its collected value padded to the item
                    // length. An empty value becomes spaces.
                    bldr.Remove(NAACCRLayout[e.Key].ItemStart - 1, NAACCRLayout[e.Key].ItemLength);
                    bldr.Insert(NAACCRLayout[e.Key].ItemStart - 1, e.Value.PadRight(NAACCRLayout[e.Key].ItemLength));
                    if (_debug)
                    {
                        Logger log5 = new Logger(Program.GetAppPath() + "\\extract.log");
                        log5.Write("Item = " + e.Key.ToString() + " for Schema = " + schema + " was written to the extract file.");
                    }
                }
            }
        }

        private bool IncludeCSSSField(int CSSSField, string SchemaName, string DxYear, DataTable dtCSSSFOptions)
        {
            if ((CSSSField == 2880 && (SchemaName == "KaposiSarcoma" || SchemaName == "Lymphoma" || SchemaName == "LymphomaOcularAdnexa")) ||
                            (CSSSField == 2865 && SchemaName == "SkinEyelid") ||
                            (CSSSField == 2876 && (SchemaName == "MerkelCellPenis" || SchemaName == "MerkelCellScrotum" || SchemaName == "MerkelCellSkin" || SchemaName == "MerkelCellVulva")))
            {
                if (_debug)
                {
                    Logger log5 = new Logger(Program.GetAppPath() + "\\extract.log");
                    log5.Write("Item = " + CSSSField.ToString() + ", Schema = " + SchemaName + " was suppressed in SuppressCERAllItem");
                }
                return false;
            }
            return true;
        }          

        /// <summary>
        /// Returns a WHERE condition that can be used to extract reportable cases
        /// </summary>
        /// <returns></returns>
        private string SelectReportableCondition()
        {
            // The condition selects behavior 2 or 3 cases minus an excluded group, plus behavior 0
            // or 1 cases at listed sites from 2004, plus behavior 1 cases with listed histologies.
            // The outer parentheses let callers append AND clauses safely.
            string condition = string.Empty;
            condition = "(((medicalsum.BehaviorICDO3 = '2' OR medicalsum.BehaviorICDO3 = '3') ";
            condition += "AND NOT ";
            condition += "( ";
            // Site C44 is excluded for histology ranges 8000–8005, 8010–8046, 8050–8084 and
            // 8090–8110. For example, behavior 3, C443 and 8070 is not selected. The convert calls
            // require numeric histology text on these rows.
            condition += "(Left(medicalsum.PSite,3)='C44' ";
            condition += "AND ";
            condition += "((convert(smallint,medicalsum.HistTypeICDO3) >= 8000 " +
                                       "AND convert(smallint,medicalsum.HistTypeICDO3) <= 8005) ";
            condition += "OR ";
            condition += "(convert(smallint,medicalsum.HistTypeICDO3) >= 8010 " +
                                       "AND convert(smallint,medicalsum.HistTypeICDO3) <= 8046) ";
            condition += "OR ";
            condition += "(convert(smallint,medicalsum.HistTypeICDO3) >= 8050 " +
                                      "AND convert(smallint,medicalsum.HistTypeICDO3) <= 8084) ";
            condition += "OR ";
            condition += "(convert(smallint,medicalsum.HistTypeICDO3) >= 8090 " +
                                      "AND convert(smallint,medicalsum.HistTypeICDO3) <= 8110)) ";
            condition += ") ";
            // Also excluded: C53 in situ from 1996, C619 with 8148 from 2001, and histology 8077
            // at sites C51, C52, C53, C210 or C211, since SQL binds AND before OR.
            condition += "OR (Left(medicalsum.PSite,3) = 'C53' " +
                                       "AND medicalsum.BehaviorICDO3 = '2' AND left(medicalsum.dxdate,4)>='1996') ";
            condition += " OR (medicalsum.PSite = 'C619' AND MedicalSum.HistTypeICDO3 = '8148' " +
                                       "AND left(medicalsum.dxdate,4)>='2001')";
            condition += " OR (left(medicalsum.psite,3) = 'C51'" +
                                       " OR left(medicalsum.psite,3) = 'C52'" +
                                       " OR left(medicalsum.psite,3) = 'C53' OR medicalsum.psite = 'C211' OR medicalsum.psite = 'C210')";
            condition += " AND medicalsum.HistTypeICDO3='8077')";
            condition += ") ";
            // Behavior 0 or 1 qualifies only from 2004 and only at C70 to C72 or at C751 through
            // C753.
            condition += " OR ((medicalsum.behavioricdo3 = '0' " +
                                      "or medicalsum.behavioricdo3 = '1') AND " +
                                      "left(medicalsum.dxdate,4) >= 2004 AND (left(medicalsum.psite,3)='C70' OR left(medicalsum.psite,3)='C71' " +
                                      "OR left(medicalsum.psite,3)='C72' or medicalsum.psite = 'C751' OR medicalsum.psite = 'C752' OR medicalsum.psite = 'C753'))";
            // Behavior 1 qualifies before 2001 for the five listed histologies, and in any year
            // for 9421; the latter is the case where Extract forces item 523 to "3".
            condition += " OR (medicalsum.behavioricdo3 = '1' AND " +
                                       "substring(Medicalsum.DxDate,1,4) < 2001 " +
                                       "AND medicalsum.histtypeicdo3 IN ('8442', '8451', '8462', '8472', '8473')";
            condition += " OR (medicalsum.behavioricdo3 = '1' " +
                                       "AND medicalsum.histtypeicdo3 = '9421'))";
            condition += ")";
            return condition;
        }

        /// <summary>
        /// Select Case Counts
        /// </summary>
        /// <param name="From"></param>
        /// <param name="Where"></param>
        /// <param name="dt"></param>
        public void PrepareReport(ref string From, string Where, NPCRExtractReportDataSet.ReportTableDataTable dt)
        {
            // The join adds MedicalSum_3 only when the registry reports three MedicalSum tables.
            // From is returned through the ref parameter as well as used here.
            From = " \r\n" +
                    "From Medicalsum inner join Medicalsum_2 on Medicalsum.MedrefID = Medicalsum_2.MedrefID" +
                    (this.RegistryDB.MedicalSumTables == 3 ? " inner join MedicalSum_3 on Medicalsum_3.MedrefID = Medicalsum.MedrefID" : "") +
                    " inner join Patients on Patients.PatientID = Medicalsum.PatientID " +
                    " inner join Patients_2 on Patients_2.PatientID = Patients.PatientID";

            //Populate the Reports data table with all of the years that we are extracting
            int[] years = Enumerable.Range(DiagnosisYearFrom, DiagnosisYearTo - (DiagnosisYearFrom - 1)).ToArray();
            // One zeroed row is created per year so years with no cases still appear. For example,
            // 2010 to 2012 gives three rows. A range where To is below From minus one makes
            // Enumerable.Range throw.
            foreach (int i in years)
            {
                NPCRExtractReportDataSet.ReportTableRow reportrow = dt.NewReportTableRow();
                reportrow.Year = i.ToString();
                reportrow.CaseCount = 0;
                reportrow.MalignantCount = 0;
                reportrow.InsituBladderCount = 0;
                reportrow.InsituOtherCount = 0;
                reportrow.NPCRIncidentCount = 0;
                reportrow.BenignBrainCount = 0;
                reportrow.UnknownAge = 0;
                reportrow.UnknownSex = 0;
                reportrow.UnknownRace = 0;
                reportrow.UnknownCounty = 0;
                reportrow.DCO = 0;
                reportrow.DCOPercentBase = 0;
                // Percentages start as "0.00%" and are replaced only when their base is positive.
                reportrow.UnknownAgePercent = "0.00%";
                reportrow.UnknownSexPercent = "0.00%";
                reportrow.UnknownRacePercent = "0.00%"; //added 06/12/2012
                reportrow.UnknownCountyPercent = "0.00%"; //added 06/12/2012
                reportrow.DCOPercent = "0.00%";

                dt.Rows.Add(reportrow);
            }
            
                        
            // One scratch table serves every query. Fill opens and closes the connection itself if
            // it is closed.
            DataTable table = new DataTable();
            using (SqlDataAdapter sda = new SqlDataAdapter())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = this.RegistryDB.RegistryConnection;

                    //count total cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS TotalCaseCount " + From + " WHERE " + Where + " GROUP BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        // The Where clause limits years to the requested range, so the lookup
                        // finds exactly one prepared row; a year outside it would make the [0]
                        // index throw.
                        dt.Select("Year = '" + year + "'")[0]["CaseCount"] = dr["TotalCaseCount"];
                    }
                    // Clearing rows keeps the columns. Each later Fill adds its own count column,
                    // and only the current query's rows are read.
                    table.Rows.Clear();

                    //count malignant
                    cmd.CommandText = "SELECT left(DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS Malignant " + From + " WHERE " + Where + " AND behavioricdo3= '3' GROUP BY LEFT(DxDate,4) ORDER BY LEFT(DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["MalignantCount"] = dr["Malignant"];
                    }
                    table.Rows.Clear();

                    //Count Insitu Bladder Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS InsituBladder " + From + " WHERE " + Where + " AND (behavioricdo3= '2' and left(psite,3)='C67') GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["InsituBladderCount"] = dr["InsituBladder"];
                    }
                    table.Rows.Clear();

                    //Count Insitu Non-Bladder Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS InsituOther " + From + " WHERE " + Where + " AND (behavioricdo3= '2' and left(psite,3)<>'C67') GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["InsituOtherCount"] = dr["InsituOther"];
                    }
                    table.Rows.Clear();

                    //Count Brain Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS BenignBrain " + From + " WHERE " + Where + " AND ((behavioricdo3= '0' or behavioricdo3 = '1') and (left(psite,3)='C70' or left(psite,3)='C71' or left(psite,3)='C72' or psite='C751' or psite='C752' or psite = 'C753')) GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["BenignBrainCount"] = dr["BenignBrain"];
                    }
                    table.Rows.Clear();

                    //Count Unknown Age Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS UnknownAgeCount " + From + " WHERE " + Where + " AND ((behavioricdo3= '2' and left(psite,3)='C67') or behavioricdo3='3') and (agedx = '' or agedx = '999') GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    // The unknown-value counts use the same population as NPCRIncidentCount,
                    // behavior 3 or in situ C67, so their percentages below share that base.
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["UnknownAge"] = dr["UnknownAgeCount"];
                    }
                    table.Rows.Clear();

                    //Count Unknown Sex Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS UnknownSexCount " + From + " WHERE " + Where + " AND ((behavioricdo3= '2' and left(psite,3)='C67') or behavioricdo3='3') and (sex = '' or sex = '9') GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["UnknownSex"] = dr["UnknownSexCount"];
                    }
                    table.Rows.Clear();

                    //Count Unknown Race Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS UnknownRaceCount " + From + " WHERE " + Where + " AND ((behavioricdo3= '2' and left(psite,3)='C67') or behavioricdo3='3') and (race1 = '' or race1 = '99') GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["UnknownRace"] = dr["UnknownRaceCount"];
                    }
                    table.Rows.Clear();

                    //Count Unknown County Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS UnknownCountyCount " + From + " WHERE " + Where + " AND ((behavioricdo3= '2' and left(psite,3)='C67') or behavioricdo3='3') and (dxcounty = '' or dxcounty = '999') GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["UnknownCounty"] = dr["UnknownCountyCount"];
                    }
                    table.Rows.Clear();

                    //Count DCO Cases
                    cmd.CommandText = "SELECT left(medicalsum.DxDate,4) AS Year, count(left(medicalsum.DxDate,4)) AS DCOCount " + From + " WHERE " + Where + " AND (((behavioricdo3= '2' and left(psite,3)='C67') or behavioricdo3='3') OR ((behavioricdo3= '0' or behavioricdo3 = '1') and (left(psite,3)='C70' or left(psite,3)='C71' " +
                                    "or left(psite,3)='C72' or psite='C751' or psite='C752' or psite = 'C753'))) and typerepsrc = '7' GROUP BY LEFT(Medicalsum.DxDate,4) ORDER BY LEFT(Medicalsum.DxDate,4)";
                    // The DCO population adds the behavior 0 or 1 sites, matching the
                    // DCOPercentBase computed below.
                    sda.SelectCommand = cmd;
                    sda.Fill(table);
                    foreach (DataRow dr in table.Rows)
                    {
                        //Add this data to our Reports table
                        string year = dr["year"].ToString();
                        dt.Select("Year = '" + year + "'")[0]["DCO"] = dr["DCOCount"];
                    }
                    
                    //Calculate percentegement
                    int Malignant = 0;
                    
                    foreach (NPCRExtractReportDataSet.ReportTableRow dr in dt.Rows)
                    {
                        // The incidence count is the malignant count plus in situ C67. For
                        // example, 100 malignant and 20 in situ C67 give 120.
                        Malignant = dr.MalignantCount + dr.InsituBladderCount;
                        dr.NPCRIncidentCount = Malignant;

                        dr.DCOPercentBase = dr.NPCRIncidentCount + dr.BenignBrainCount;

                        //Calculate the DCO Percentage
                        // When the base is zero the percentage keeps its preset "0.00%", which
                        // avoids dividing by zero.
                        if (dr.DCOPercentBase > 0)
                        {
                            // The format pads to two integer digits. For example, 3 DCO cases on a
                            // base of 120 give 2.5, shown as "02.50%", and a full base shows
                            // "100.00%".
                            dr["dcopercent"] = string.Format("{0:00.00}%", (((float)dr.DCO / dr.DCOPercentBase) * 100F));
                        }

                        if (dr.NPCRIncidentCount > 0)
                        {
                            // Each unknown-value share divides by the incidence count. For
                            // example, 6 unknown ages out of 120 give "05.00%".
                            dr.UnknownAgePercent = string.Format("{0:00.00}%", (((float)dr.UnknownAge / dr.NPCRIncidentCount) * 100F));
                            dr.UnknownRacePercent = string.Format("{0:00.00}%", (((float)dr.UnknownRace / dr.NPCRIncidentCount) * 100F));
                            dr.UnknownSexPercent = string.Format("{0:00.00}%", (((float)dr.UnknownSex / dr.NPCRIncidentCount) * 100F));
                            dr.UnknownCountyPercent = string.Format("{0:00.00}%", (((float)dr.UnknownCounty / dr.NPCRIncidentCount) * 100F));
                        }
                    }
                }
            }
        }

        #endregion //Methods
    }
}
