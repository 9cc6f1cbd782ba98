/*
 * Connects a native Collaborative Stage library to managed code through P/Invoke and turns a
 * NaaccrRecord into derived staging values. The string getters wrap native calls that return ANSI
 * char pointers and copy the text into managed strings with Marshal.PtrToStringAnsi.
 * WriteDerivedValues fills a fixed-layout tDatacard from named record items and passes it by
 * reference to Calculate. It then copies the returned stor_ fields back into the record and
 * returns the card's bit-coded ErrorCode. SummarizeErrorCode turns that code into readable lines
 * using the same flag constants, and the static DataCard property keeps the last card Calculate
 * returned.
 */
using System;
using System.Linq;
using TaldaDor.Entity;


namespace TaldaDor.CSInterop
{
using System.Runtime.InteropServices;

   /// <summary>
   /// Every member of this class is static, so DataCard is one slot shared by the whole process,
   /// and each WriteDerivedValues call that gets past Calculate replaces it.
   /// </summary>
   public class CS
    {

       [DllImport("user32.dll", EntryPoint = "SendMessageA", CharSet = CharSet.Ansi)]
       public static extern int SendMessageA(IntPtr hwnd,int wMsg,int wParam,IntPtr lParam);
       /// <summary>
       /// Returns a pointer to a null-terminated ANSI version string. GetCSVersion copies it, and
       /// WriteDerivedValues writes that copy into the record's version items.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_version", CharSet = CharSet.Ansi)]
       public static extern IntPtr GetVersion();

       /// <summary>
       /// Maps a schema number to a pointer to its ANSI name. GetSchemaName is the managed wrapper
       /// that copies the text.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_schema_name", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr CStage_get_schema_name(int Schema);


       /// <summary>
       /// With CharSet.Ansi the three managed strings are passed as null-terminated ANSI copies
       /// that exist only for the length of the call. The int result is returned to the caller
       /// as-is.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_schema_number", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int CStage_get_schema_number(
       string site,
       string histology,
       string Disc);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_number_of_schemas")]
       public static extern int CStage_get_number_of_schemas();

       /// <summary>
       /// The count getters return plain ints and need no wrapper. The IntPtr getters differ: each
       /// has a managed method that copies the text they point to.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_number_of_tables", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetNumberOfTables(int Schema);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_number_of_rows", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetNumberOfRows(int Schema, int Table);

       /// <summary>
       /// Returns an ANSI pointer, which GetTimeStamp copies into a string.
       /// </summary>
       [DllImport("cstage.dll", EntryPoint = "CStage_get_timestamp", CharSet = CharSet.Ansi)]
       public static extern IntPtr _GetTimeStamp();

       /// <summary>
       /// The card goes by reference, so the marshaller copies the managed struct into the native
       /// layout before the call and copies the native fields back into card afterwards. This is
       /// how WriteDerivedValues later reads the stor_ outputs and ErrorCode. The int return value
       /// is separate from card.ErrorCode.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_calculate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int Calculate(ref tDatacard card);

       [DllImport("cstage.dll", EntryPoint = "CStage_code_is_valid", CharSet = CharSet.Ansi)]
       public static extern int CodeIsValid();
 

       /// <summary>
       /// Each import with a leading underscore returns a raw ANSI pointer. Each has a wrapper of
       /// the same name without the underscore that converts the pointer with
       /// Marshal.PtrToStringAnsi.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_pattern", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetTablePattern(int Schema, int Table);
       /// <summary>
       /// Schema, Table and Row pass straight through, so any range check on them happens inside
       /// the library and not here.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_description_string", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetDescriptionString(int Schema, int Table, int Row);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_code_string", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetCodeString(int Schema, int Table, int Row, int Column);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_number_table_notes", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetNumberOfNotes(int Schema, int Table);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_note", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetTableNote(int Schema, int Table, int Counter);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_number_table_footnotes", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetNumberOfFootnotes(int Schema, int Table);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_footnote", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetTableFootnote(int Schema, int Table, int Counter);

       /// <summary>
       /// Takes no arguments, so its result depends only on state held inside the library and not
       /// on anything passed from here.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_display_code", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetDisplayCode();

       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_title", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetTableTitle(int Schema, int Table);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_subtitle", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetTableSubtitle(int Schema, int Table);

       /// <summary>
       /// Like the other argument-free imports, these work on data held inside the library.
       /// WriteDerivedValues instead passes its own card to Calculate.
       /// </summary>
       [DllImport("cstage0205.dll", EntryPoint = "CStage_move_naaccr_to_datacard", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int MoveNAACCRToDataCard();
       [DllImport("cstage0205.dll", EntryPoint = "CStage_move_datacard_to_naaccr", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int MoveDataCardToNAACCR();


       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_descrip_col_header", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetDescripColumnHeader(int Schema, int Table);
       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_code_col_header", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern IntPtr _GetCodeColumnHeader(int Schema, int Table, int Column);


       [DllImport("cstage0205.dll", EntryPoint = "CStage_validate_inputs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int ValidateInput();

       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_usage", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetTableUsage();

       [DllImport("cstage0205.dll", EntryPoint = "CStage_get_table_currency", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetTableCurrency();

       [DllImport("cstage0205.dll", EntryPoint = "CStage_VB_get_table_role", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
       public static extern int GetTableRole();

       public static int NumberSchemas;

       /// <summary>
       /// Bit flags for tDatacard.ErrorCode. Each single-bit constant marks one failed lookup, and
       /// the composite masks OR them together so one AND test answers whether any member failed.
       /// AOK (0) means no bit is set.
       /// </summary>
       public const int AOK = 0;
        /// <summary>
        /// Bit 0 lies outside CSTAGEFAIL, so SummarizeErrorCode writes nothing for it.
        /// WriteDerivedValues still blanks the derived items when ErrorCode is 1, because it tests
        /// ErrorCode &gt; 0.
        /// </summary>
        public const int NONFAILMSG = 1;
        public const int EXTAJCCFAIL = 2;
        public const int NODESAJCCFAIL = 4;
        public const int METSAJCCFAIL = 8;
        public const int EXTEVALFAIL = 16;
        public const int NODESEVALFAIL = 32;
        public const int METSEVALFAIL = 64;
        public const int STAGEAJCCFAIL = 128;

        /// <summary>
        /// Worked values: TNMAJCCFAIL = 2|4|8 = 14 and AJCCFAIL = 14|128 = 142. EVALSFAIL =
        /// 16|32|64 = 112, so TNMorEVALSFAIL = 254, which covers bits 1 to 7.
        /// </summary>
        public const int TNMAJCCFAIL = (EXTAJCCFAIL | NODESAJCCFAIL | METSAJCCFAIL);
        public const int AJCCFAIL = (TNMAJCCFAIL | STAGEAJCCFAIL);
        public const int EVALSFAIL = (EXTEVALFAIL | NODESEVALFAIL | METSEVALFAIL);
        public const int TNMorEVALSFAIL = (AJCCFAIL | EVALSFAIL);
        /// <summary>
        /// The SEER 1977 flags use bits 8 to 11: TNM77FAIL = 256|512|1024 = 1792 and SEER77FAIL =
        /// 1792|2048 = 3840.
        /// </summary>
        public const int EXT77FAIL = 256;
        public const int NODES77FAIL = 512;
        public const int METS77FAIL = 1024;
        public const int STAGE77FAIL = 2048;
        public const int TNM77FAIL = (EXT77FAIL | NODES77FAIL | METS77FAIL);
        public const int SEER77FAIL = (TNM77FAIL | STAGE77FAIL);
        /// <summary>
        /// The SEER 2000 flags use bits 12 to 15: TNM2000FAIL = 4096|8192|16384 = 28672 and
        /// SEER2000FAIL = 28672|32768 = 61440.
        /// </summary>
        public const int EXT2000FAIL = 4096;
        public const int NODES2000FAIL = 8192;
        public const int METS2000FAIL = 16384;
        public const int STAGE2000FAIL = 32768;
        public const int TNM2000FAIL = (EXT2000FAIL | NODES2000FAIL | METS2000FAIL);
        public const int SEER2000FAIL = (TNM2000FAIL | STAGE2000FAIL);
        /// <summary>
        /// These masks join the AJCC 6 lookup bit and eval bit for one axis. For example, TorEFAIL
        /// = 2|16 = 18.
        /// </summary>
        public const int TorEFAIL = (EXTAJCCFAIL | EXTEVALFAIL);
        public const int NorEFAIL = (NODESAJCCFAIL | NODESEVALFAIL);
        public const int MorEFAIL = (METSAJCCFAIL | METSEVALFAIL);
        /// <summary>
        /// Bits 16 to 19 cover site, histology, discriminator and version and are not part of
        /// CSTAGEFAIL. SCHEMASLECTIONFAIL = 65536|131072|262144 = 458752.
        /// </summary>
        public const int SITEFAIL = 65536;
        public const int HISTFAIL = 131072;
        public const int DISCRIMINATORFIAL = 262144;
        public const int VERSIONFAIL = 524288;
        public const int SITEorHISTFAIL = (SITEFAIL | HISTFAIL);
        public const int SCHEMASLECTIONFAIL = (SITEorHISTFAIL | DISCRIMINATORFIAL);
        /// <summary>
        /// The AJCC 7 flags use bits 20 to 26, from 1048576 up to 67108864.
        /// </summary>
        public const int EXTAJCC7FAIL = 1048576;
        public const int NODESAJCC7FAIL = 2097152;
        public const int METSAJCC7FAIL = 4194304;
        public const int EXTEVALAJCC7FAIL = 8388608;
        public const int NODESEVALAJCC7FAIL = 16777216;
        public const int METSEVALAJCC7FAIL = 33554432;
        public const int STAGEAJCC7FAIL = 67108864;

        /// <summary>
        /// TNMAJCC7FAIL = 7340032, AJCC7FAIL = 74448896 and EVALS7FAIL = 58720256, so
        /// TNM7orEVALS7FAIL = 133169152 and holds every AJCC 7 bit.
        /// </summary>
        public const int TNMAJCC7FAIL = (EXTAJCC7FAIL | NODESAJCC7FAIL | METSAJCC7FAIL);
        public const int AJCC7FAIL = (TNMAJCC7FAIL | STAGEAJCC7FAIL);
        public const int EVALS7FAIL = (EXTEVALAJCC7FAIL | NODESEVALAJCC7FAIL | METSEVALAJCC7FAIL);
        public const int TNM7orEVALS7FAIL = (AJCC7FAIL | EVALS7FAIL);

        /// <summary>
        /// CSTAGEFAIL = 133234686, which is bits 1 to 15 plus bits 20 to 26. Because it includes
        /// the AJCC 7 bits, a failure of AJCC 7 alone also passes the first test in
        /// SummarizeErrorCode.
        /// </summary>
        public const int CSTAGEFAIL = (TNMorEVALSFAIL | SEER77FAIL | SEER2000FAIL | AJCC7FAIL | TNM7orEVALS7FAIL);

        /*
         * Fields that this DLL produces 
         */
        public const int Derived_AJCC_T_FIELD = 2940;
        public const int Derived_AJCC_N_FIELD = 2960;
        public const int Derived_AJCC_M_FIELD = 2980;
        public const int Derived_AJCC_STAGE_FIELD = 3000;
        public const int Derived_SS1977_FIELD = 3010;
        public const int Derived_SS2000_FIELD = 3020;
        public const int Derived_AJCC_T_DESCR_FIELD = 2950;
        public const int Derived_AJCC_N_DESCR_FIELD = 2970;
        public const int Derived_AJCC_M_DESCR_FIELD = 2990;
        public const int Derived_AJCC7_T_FIELD = 3400;
        public const int Derived_AJCC7_N_FIELD = 3410;
        public const int Derived_AJCC7_M_FIELD = 3420;
        public const int Derived_AJCC7_STAGE_FIELD = 3430;
        public const int Derived_AJCC7_T_DESCR_FIELD = 3402;
        public const int Derived_AJCC7_N_DESCR_FIELD = 3412;
        public const int Derived_AJCC7_M_DESCR_FIELD = 3422;

        /* 
	 * Values for the ATTRROLE field.
	 */
        public const int ATTRROLE_INPUT   = 0;
        public const int ATTRROLE_HISTOINC = 1;
        public const int ATTRROLE_HISTOEXC = 2;
        public const int ATTRROLE_STAGE    = 3;
        public const int ATTRROLE_EXTRA    = 4;

        /// <summary>
        /// Names of the seven AJCC 7 items that WriteDerivedValues writes. ClearItems walks this
        /// list to blank them, so it has to stay in step with the AJCC 7 SetItemValue calls.
        /// </summary>
        private static readonly string[] AJCC7Items = { "DerivedAJCC7M", "DerivedAJCC7MDes", "DerivedAJCC7N", "DerivedAJCC7NDes", "DerivedAJCC7T", "DerivedAJCC7TDes", "DerivedAJCC7StGrp" };
        /// <summary>
        /// Names of the seven AJCC 6 items, used the same way. Together with AJCC7Items these are
        /// the 14 items blanked when ErrorCode is nonzero.
        /// </summary>
        private static readonly string[] AJCC6Items = { "DerivedAJCC6M", "DerivedAJCC6MDes", "DerivedAJCC6N", "DerivedAJCC6NDes", "DerivedAJCC6T", "DerivedAJCC6TDes", "DerivedAJCC6StGrp" };



        /// <summary>
        /// Sequential ANSI layout for the card passed to Calculate. With CharSet.Ansi each char
        /// marshals as one byte, and each ByValArray becomes an inline buffer of SizeConst bytes,
        /// so field order and sizes must match the native struct exactly. Input fields come first,
        /// then the T, N, M and stage outputs, then the stor_ outputs that WriteDerivedValues
        /// copies into the record, then ErrorCode and the messages buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct tDatacard
        {
            /* Input Variables*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] hist;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public char[] site;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] diagnosis_year;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public char[] csver_original;
            /// <summary>
            /// Single-char fields marshal as one byte each; InitializeDataCard sets them to a space
            /// before any record value is read.
            /// </summary>
            public char behav;
            public char grade;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] age;
            public char lvi;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] tsize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ext;
            public char    exteval;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] nodes;
            public char    nodeseval;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public char[] lnpos;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public char[] lnexam;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public char[] mets;
            public char    metseval;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf4;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf5;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf6;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf7;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf8;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf9;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf10;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf11;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf12;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf13;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf14;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf15;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf16;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf17;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf18;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf19;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf20;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf21;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf22;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf23;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf24;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] ssf25;

            /// <summary>
            /// The t, n, m and stage outputs are 12 bytes wide and the description outputs 4.
            /// WriteDerivedValues reads only the stor_ versions, never these.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] t;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] tdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] n;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] ndescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] m;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] mdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] ajcc;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] ajcc7_t;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] ajcc7_tdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] ajcc7_n;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] ajcc7_ndescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] ajcc7_m;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] ajcc7_mdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] ajcc7_stage;

            /// <summary>
            /// The 1977 and 2000 summary outputs are 8 bytes each. Only stor_ss77 and stor_ss2000
            /// are copied back to the record.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] t77;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] n77;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] m77;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] ss77;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] t2000;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] n2000;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] m2000;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] ss2000;

            /* Stor Values */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_t;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_tdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_n;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ndescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_m;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_mdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ajcc;

            /// <summary>
            /// The AJCC 7 T, N, M and stage store fields are 4 bytes wide, while the other stor_
            /// fields are 3. CardValue trims nulls from both ends, so a shorter code comes back
            /// without null padding.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] stor_ajcc7_t;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ajcc7_tdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] stor_ajcc7_n;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ajcc7_ndescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] stor_ajcc7_m;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ajcc7_mdescr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] stor_ajcc7_stage;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ss77;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public char[] stor_ss2000;

            /* Output */
            /* We need to know whether the CS was successful or not.*/
            public uint ErrorCode;
            /// <summary>
            /// Inline 3000-byte text buffer. Like the other arrays, it comes back through the ref
            /// argument of Calculate.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3000)]
            public char[] messages;
        }



        /// <summary>
        /// Return's the version number.
        /// </summary>
        /// <returns></returns>
        public static string GetCSVersion()
        {
            // Copies the library's string up to its first null. Nothing here frees the native
            // buffer. An IntPtr.Zero return gives null rather than an empty string.
            return Marshal.PtrToStringAnsi(GetVersion());
        }

       public static string GetSchemaName(int Schema)
        {
            // Same copy-only conversion as GetCSVersion, keyed by schema number.
            return Marshal.PtrToStringAnsi(CS.CStage_get_schema_name(Schema));
        }

       /// <summary>
       /// Holds the last card Calculate returned in WriteDerivedValues. tDatacard is a struct, so
       /// each read of this property gives a copy of its fields, while the arrays inside are shared
       /// references.
       /// </summary>
       public static tDatacard DataCard { get; set; }

       public static string GetTimeStamp()
       {
           return Marshal.PtrToStringAnsi(_GetTimeStamp());
       }
       /// <summary>
       /// Each wrapper from here down passes its indexes straight to the import and converts the
       /// returned pointer with the same null-to-null rule as GetCSVersion.
       /// </summary>
       public static string GetTablePattern(int Schema,int Table)
       {
           return Marshal.PtrToStringAnsi(_GetTablePattern(Schema, Table));
       }

       public static string GetDescriptionString(int Schema,int Table,int Row)
       {
           return Marshal.PtrToStringAnsi(_GetDescriptionString(Schema, Table, Row));
       }

       public static string GetCodeString(int Schema, int Table, int Row, int Column)
       {
           return Marshal.PtrToStringAnsi(_GetCodeString(Schema, Table, Row, Column));
       }

       /// <summary>
       /// Counter selects one note. The count import GetNumberOfNotes is separate, so callers pair
       /// the two themselves.
       /// </summary>
       public static string GetTableNote(int Schema,int Table,int Counter)
       {
           return Marshal.PtrToStringAnsi(_GetTableNote(Schema,Table,Counter));
       }
       public static string GetTableFootnote(int Schema,int Table,int Counter)
       {
           return Marshal.PtrToStringAnsi(_GetTableFootnote(Schema,Table, Counter));
       }


       public static string GetDisplayCode()
       {
           return Marshal.PtrToStringAnsi(_GetDisplayCode());
       }


       public static string GetTableTitle(int Schema,int Table)
       {
           return Marshal.PtrToStringAnsi(_GetTableTitle(Schema,Table));
       }

       public static string GetTableSubtitle(int Schema,int Table)
       {
           return Marshal.PtrToStringAnsi(_GetTableSubtitle(Schema,Table));
       }

       public static string GetDescripColumnHeader(int Schema,int Table)
       {
           return Marshal.PtrToStringAnsi(_GetDescripColumnHeader(Schema,Table));
       }

       public static string GetCodeColumnHeader(int Schema,int Table,int Column)
       {
           return Marshal.PtrToStringAnsi(_GetCodeColumnHeader(Schema,Table,Column));
       }



       /// <summary>
       /// Builds multi-line text from an error code, one line for each set flag, grouped as AJCC 6,
       /// AJCC 7, SEER 1977 and SEER 2000. A group is written only when its Calculate flag is true,
       /// so turning a group off hides its failures. The long parameter accepts the uint from
       /// WriteDerivedValues without a cast. Bits outside CSTAGEFAIL (0 and 16 to 19) add nothing,
       /// so ErrCode 65536 gives an empty string.
       /// </summary>
       public static string SummarizeErrorCode(long ErrCode,bool CalculateAJCC,bool CalculateAJCC7,bool CalculateSEER1977,bool CalculateSEER2000)
       {
           //if calc == false, no need to report it.
           string message = "";

           //Summarize the CS AJCC 6 error code
           if((ErrCode & CSTAGEFAIL) > 0)
           {
               if (CalculateAJCC)
               {
                   // Because CSTAGEFAIL also holds the AJCC 7 and SEER bits, this heading appears
                   // with CalculateAJCC true even when only 1048576 (EXTAJCC7FAIL) is set. In that
                   // case nothing follows it, since 1048576 & 254 is 0.
                   message += "There was a Collaborative Stage Failure." +
                              Environment.NewLine;

                   // Worked example: ErrCode 6 sets EXTAJCCFAIL and NODESAJCCFAIL. This adds the
                   // AJCC6 failure line, the T, N, or M line, then T lookup failed and N lookup
                   // failed. The M line is skipped because 6 & 8 is 0.
                   if ((ErrCode & TNMorEVALSFAIL) > 0)
                   {
                       if ((ErrCode & AJCCFAIL) > 0)
                       {
                           message += "A failure of AJCC6 TNM, Stage Group, or Eval" + Environment.NewLine;
                           if ((ErrCode & TNMAJCCFAIL) > 0)
                           {
                               message += "The lookup of T, N, or M for AJCC6 failed." +
                                          Environment.NewLine;
                               // The three axis checks are independent ifs, not else-ifs, so any
                               // mix of T, N and M lines can appear under the heading.
                               if ((ErrCode & EXTAJCCFAIL) > 0)
                               {
                                   message += "T lookup failed." + Environment.NewLine;
                               }
                               if ((ErrCode & NODESAJCCFAIL) > 0)
                               {
                                   message += "N lookup failed." + Environment.NewLine;
                               }
                               if ((ErrCode & METSAJCCFAIL) > 0)
                               {
                                   message += "M lookup failed." + Environment.NewLine;
                               }
                           }
                           if ((ErrCode & STAGEAJCCFAIL) > 0)
                           {
                               message += "AJCC6 Stage Group lookup failed." +
                                          Environment.NewLine;
                           }
                       }
                       // Eval bits are tested apart from AJCCFAIL. ErrCode 16 gives the heading,
                       // An Eval lookup failed and T eval lookup failed, with no AJCC6 TNM line.
                       if ((ErrCode & EVALSFAIL) > 0)
                       {
                           message += "An Eval lookup failed." + Environment.NewLine;
                           if ((ErrCode & EXTEVALFAIL) > 0)
                           {
                               message += "T eval lookup failed." + Environment.NewLine;
                           }
                           if ((ErrCode & NODESEVALFAIL) > 0)
                           {
                               message += "N eval lookup failed." + Environment.NewLine;
                           }
                           if ((ErrCode & METSEVALFAIL) > 0)
                           {
                               message += "M eval lookup failed." + Environment.NewLine;
                           }
                       }
                   }
               }
           }

           //Summarize the CS AJCC 7 error code.
           if((ErrCode & TNM7orEVALS7FAIL) > 0)
           {
               // AJCC 7 is tested against its own mask, not CSTAGEFAIL, and has no extra heading
               // line. Its T, N and M texts match the AJCC 6 ones, so only the heading above them
               // shows which edition failed.
               if (CalculateAJCC7)
               {
                   message += "A failure of AJCC7 TNM, Stage Group, or Eval" + Environment.NewLine;
                   if((ErrCode & AJCC7FAIL) > 0)
                   {
                       message += "The AJCC7 TNM or Stage Group calculation failed." +
                                  Environment.NewLine;
                       if ((ErrCode & TNMAJCC7FAIL) > 0)
                       {
                           message += "The lookup of T, N, or M for AJCC7 failed." +
                                      Environment.NewLine;
                           if ((ErrCode & EXTAJCC7FAIL) > 0)
                           {
                               message += "T lookup failed." + Environment.NewLine;
                           }
                           if ((ErrCode & NODESAJCC7FAIL) > 0)
                           {
                               message += "N lookup failed." + Environment.NewLine;
                           }
                           if ((ErrCode & METSAJCC7FAIL) > 0)
                           {
                               message += "M lookup failed." + Environment.NewLine;
                           }
                       }
                       if ((ErrCode & STAGEAJCC7FAIL) > 0)
                       {
                           message += "AJCC7 Stage Group lookup failed." +
                                      Environment.NewLine;
                       }
                   }
                   // ErrCode 8388608 gives the AJCC7 heading, An AJCC7 Eval lookup failed and T
                   // eval lookup failed, with no TNM line, because 8388608 & AJCC7FAIL is 0.
                   if((ErrCode & EVALS7FAIL) > 0)
                   {
                       message += "An AJCC7 Eval lookup failed." + Environment.NewLine;
                       if ((ErrCode & EXTEVALAJCC7FAIL) > 0)
                       {
                           message += "T eval lookup failed." + Environment.NewLine;
                       }
                       if ((ErrCode & NODESEVALAJCC7FAIL) > 0)
                       {
                           message += "N eval lookup failed." + Environment.NewLine;
                       }
                       if ((ErrCode & METSEVALAJCC7FAIL) > 0)
                       {
                           message += "M eval lookup failed." + Environment.NewLine;
                       }
                   }
               }
           }

           //Summarize the CS SS1977 error code.
           if((ErrCode & SEER77FAIL) > 0)
           {
               // ErrCode 2048 gives the general SEER 77 line and the Summary Stage 77 line, but no
               // TNM line, because 2048 & 1792 is 0.
               if (CalculateSEER1977)
               {
                   message += "Something in the SEER Summary Stage 77 calculation failed." +
                              Environment.NewLine;

                   if((ErrCode & TNM77FAIL) > 0)
                   {
                       message += "One or more lookups of TNM for SEER 77 failed." +
                                  Environment.NewLine;
                       if ((ErrCode & EXT77FAIL) > 0)
                       {
                           message += "Extension lookup for SEER 77 failed." +
                                      Environment.NewLine;
                       }
                       if ((ErrCode & NODES77FAIL) > 0)
                       {
                           message += "Lymph nodes lookup for SEER 77 failed." +
                                      Environment.NewLine;
                       }
                       if ((ErrCode & METS77FAIL) > 0)
                       {
                           message += "Mets at DX lookup for SEER 77 failed." +
                                      Environment.NewLine;
                       }
                   }
                   if ((ErrCode & STAGE77FAIL) > 0)
                   {
                       message += "SEER Summary Stage 77 lookup failed." +
                                  Environment.NewLine;
                   }
               }
           }

           //Summarize the CS SS2000 error code.
           if((ErrCode & SEER2000FAIL) > 0)
           {
               // Same layout as SEER 1977 on bits 12 to 15. ErrCode 12288 (4096|8192) gives the
               // general line, the TNM line, and then the extension and lymph node lines.
               if (CalculateSEER2000)
               {
                   message += "Something in the SEER Summary Stage 2000 calculation failed." +
                              Environment.NewLine;

                   if((ErrCode & TNM2000FAIL) > 0)
                   {
                       message += "One or more lookups of TNM for SEER 2000 failed." +
                                  Environment.NewLine;
                       if ((ErrCode & EXT2000FAIL) > 0)
                       {
                           message += "Extension lookup for SEER 2000 failed." +
                                      Environment.NewLine;
                       }
                       if ((ErrCode & NODES2000FAIL) > 0)
                       {
                           message += "Lymph nodes lookup for SEER 2000 failed." +
                                      Environment.NewLine;
                       }
                       if ((ErrCode & METS2000FAIL) > 0)
                       {
                           message += "Mets at DX lookup for SEER 2000 failed." +
                                      Environment.NewLine;
                       }
                   }
                   if ((ErrCode & STAGE2000FAIL) > 0)
                   {
                       message += "SEER Summary Stage 2000 lookup failed." +
                                  Environment.NewLine;
                   }
               }
           }

           // Empty when no reportable bit is set or every matching group is switched off. Each
           // line, including the last, ends with Environment.NewLine.
           return message;
       }

       /// <summary>
       /// Fills every input field of the card with spaces at its marshalled width. A record item
       /// that cannot be read in WriteDerivedValues then leaves a blank field rather than a null
       /// array or a null char. The output and stor_ arrays are not set here.
       /// </summary>
       private static void InitializeDataCard(ref CS.tDatacard card)
       {
           //initialize all elements to spaces
           card.site = new string(' ', 5).ToCharArray();
           // The widths here repeat the SizeConst values in tDatacard, so a change to one has to
           // be made in both places.
           card.hist = new string(' ', 4).ToCharArray();
           card.diagnosis_year = new string(' ', 4).ToCharArray();
           card.csver_original = new string(' ', 6).ToCharArray();
           card.behav = ' ';
           card.grade = ' ';
           card.age = new string(' ', 3).ToCharArray();
           card.lvi = ' ';
           card.tsize = new string(' ', 3).ToCharArray();
           card.ext = new string(' ', 3).ToCharArray();
           card.exteval = ' ';
           card.nodes = new string(' ', 3).ToCharArray();
           card.nodeseval = ' ';
           card.lnpos = new string(' ', 2).ToCharArray();
           card.lnexam = new string(' ', 2).ToCharArray();
           card.mets = new string(' ', 2).ToCharArray();
           card.metseval = ' ';
           card.ssf1 = new string(' ', 3).ToCharArray();
           card.ssf2 = new string(' ', 3).ToCharArray();
           card.ssf3 = new string(' ', 3).ToCharArray();
           card.ssf4 = new string(' ', 3).ToCharArray();
           card.ssf5 = new string(' ', 3).ToCharArray();
           card.ssf6 = new string(' ', 3).ToCharArray();
           card.ssf7 = new string(' ', 3).ToCharArray();
           card.ssf8 = new string(' ', 3).ToCharArray();
           card.ssf9 = new string(' ', 3).ToCharArray();
           card.ssf10 = new string(' ', 3).ToCharArray();
           card.ssf11 = new string(' ', 3).ToCharArray();
           card.ssf12 = new string(' ', 3).ToCharArray();
           card.ssf13 = new string(' ', 3).ToCharArray();
           card.ssf14 = new string(' ', 3).ToCharArray();
           card.ssf15 = new string(' ', 3).ToCharArray();
           card.ssf16 = new string(' ', 3).ToCharArray();
           card.ssf17 = new string(' ', 3).ToCharArray();
           card.ssf18 = new string(' ', 3).ToCharArray();
           card.ssf19 = new string(' ', 3).ToCharArray();
           card.ssf20 = new string(' ', 3).ToCharArray();
           card.ssf21 = new string(' ', 3).ToCharArray();
           card.ssf22 = new string(' ', 3).ToCharArray();
           card.ssf23 = new string(' ', 3).ToCharArray();
           card.ssf24 = new string(' ', 3).ToCharArray();
           card.ssf25 = new string(' ', 3).ToCharArray();
       }

       //Sets the value of the named item in the record.
       private static void SetItemValue(NaaccrRecord naaccrrecord, string itemName, string value)
       {
           // Looks the item up by name and writes through NAACCRItems at that item's ItemNumber,
           // the same index form WriteDerivedValues uses to read. Any exception from the lookup or
           // the indexing is not caught here and passes to the caller.
           naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName(itemName).ItemNumber].ItemValue = value;
       }

       //Blanks each of the named items in the record.
       private static void ClearItems(NaaccrRecord naaccrrecord, string[] itemNames)
       {
           foreach (string itemName in itemNames)
           {
               // A blanked item holds string.Empty, not spaces.
               SetItemValue(naaccrrecord, itemName, string.Empty);
           }
       }

       //Turns a datacard output field into a string without its terminating nulls.
       private static string CardValue(char[] value)
       {
           // Trim of the null character strips nulls from both ends only; spaces, and nulls
           // between other characters, stay. For example, a 3-byte field holding 1, A and a null
           // becomes "1A".
           return new string(value).Trim('\0');
       }


       /// <summary>
       /// Runs the whole calculation for one record. It reads the inputs into a fresh card, calls
       /// Calculate, writes the version and derived items back, and returns the card's ErrorCode. A
       /// Calculate result above 1 throws before any item is written, leaving both the record and
       /// DataCard as they were.
       /// </summary>
       public static uint WriteDerivedValues(ref NaaccrRecord naaccrrecord, bool CalculateAJCC, bool CalculateAJCC7, bool CalculateSEER1977, bool CalculateSEER2000)
       {
           #region [ Output Section of Calculate Function from main.c of cstage program]

           //Store the version of this code.
           string codeversion = CS.GetCSVersion();

           #endregion





           //Okay, lets convert the fields to a datacard, and then caluclate them.
           CS.tDatacard card;
           // A default card has null arrays and zero chars, so the blank fill has to come next.
           // When a try block below fails, its field keeps the blank set there.
           card = new tDatacard();
           // Passed by ref so the blanks land in this local card and not in a copy of it.
           CS.InitializeDataCard(ref card);

           // PadRight adds trailing spaces up to the field width; for example, site "C50" becomes
           // "C50" plus two spaces. Site and histology are read without a try block, so a failing
           // lookup here ends the method before Calculate.
           card.site = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("PSite").ItemNumber].ItemValue.PadRight(5).ToCharArray();
           card.hist = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("HistTypeICDO3").ItemNumber].ItemValue.PadRight(4).ToCharArray();

           // Only the year, the first 4 characters of DxDate, reaches the card. For example,
           // "20120315" gives "2012", and a blank date gives 4 spaces.
           card.diagnosis_year = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("DxDate").ItemNumber].ItemValue.PadRight(4).Substring(0, 4).ToCharArray();
           // Padded to 6 to match csver_original. The same item is read again after Calculate to
           // decide whether the version on the record is overwritten.
           card.csver_original = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSVerInputOrig").ItemNumber].ItemValue.PadRight(6).ToCharArray();

           // Behav and grade are read outside any try block. An empty ItemValue is padded to a
           // space, like the other inputs, so the calculation still runs.
           card.behav = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("BehaviorICDO3").ItemNumber].ItemValue.PadRight(1).ToCharArray()[0];
           card.grade = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("Grade").ItemNumber].ItemValue.PadRight(1).ToCharArray()[0];

           try
           {
               // Read by a fixed index, not by name. An empty value makes [0] throw, and the empty
               // catch keeps the space from InitializeDataCard. A value of two characters keeps
               // only its first.
               card.lvi = naaccrrecord.NAACCRItems[1182].ItemValue.ToCharArray()[0];
           }
           catch(Exception e)
           {}

           try
           {
               // Also read by a fixed index. PadRight(3) turns "5" into "5" plus two spaces.
               card.tsize = naaccrrecord.NAACCRItems[2800].ItemValue.PadRight(3).ToCharArray();
           }
           catch (Exception e)
           { }

           // From here on, each input follows one pattern: a failed lookup or null value is
           // swallowed, and the field keeps its blank from InitializeDataCard.
           try
           {
               card.age = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("AgeDx").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }
           catch(Exception e)
           { }
           try
           {
               card.ext = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSExt").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }
           catch(Exception e)
           { }
           try
           {
               // Single-char fields take the first character without padding. An empty
               // CSSizeExtEval therefore throws inside the try, and exteval stays a space. The
               // same holds for nodeseval and metseval.
               card.exteval = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSizeExtEval").ItemNumber].ItemValue.ToCharArray()[0];
           }catch(Exception e)
           { }
           try
           {
               card.nodes = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSLymphNodes").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.nodeseval = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSNodesEval").ItemNumber].ItemValue.ToCharArray()[0];
           }catch(Exception e)
           { }
           try
           {
               // RegNodPos and RegNodExam go into 2-byte fields, so "5" becomes "5" plus one
               // space.
               card.lnpos = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("RegNodPos").ItemNumber].ItemValue.PadRight(2).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.lnexam = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("RegNodExam").ItemNumber].ItemValue.PadRight(2).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.mets = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSMetsDx").ItemNumber].ItemValue.PadRight(2).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.metseval = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSMetsEval").ItemNumber].ItemValue.ToCharArray()[0];
           }catch(Exception e)
           { }

           // The 25 site-specific factors use the same 3-byte padding and the same fallback. Item
           // names run from CSSSF1 to CSSSF25 in field order.
           try
           {
               card.ssf1 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF1").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf2 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF2").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf3 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF3").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf4 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF4").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf5 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF5").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf6 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF6").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf7 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF7").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf8 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF8").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf9 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF9").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf10 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF10").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf11 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF11").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf12 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF12").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf13 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF13").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf14 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF14").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf15 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF15").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf16 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF16").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf17 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF17").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf18 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF18").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf19 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF19").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf20 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF20").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf21 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF21").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf22 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF22").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf23 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF23").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf24 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF24").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }
           try
           {
               card.ssf25 = naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSSSF25").ItemNumber].ItemValue.PadRight(3).ToCharArray();
           }catch(Exception e)
           { }

           //Calculate the actual staging info using the given datacard.
           int rvalue = CS.Calculate(ref card);

           // The return value and card.ErrorCode are separate. A return of 0 or 1, or any negative
           // value, lets the method continue and report lookup failures through ErrorCode.
           // Anything above 1 ends the method with an exception that carries the value.
           if (rvalue > 1)
           {
               throw new Exception("Error encountered when computing CS. Error code = " + rvalue);
           }
           // Stored before any record item is written, so DataCard reflects this call even if a
           // later SetItemValue throws.
           CS.DataCard = card;

           //Record the CS version used for this calculation.
           if (naaccrrecord.NAACCRItems[naaccrrecord.GetItemByName("CSVerInputOrig").ItemNumber].ItemValue.Trim() == "")
           {
               // Only a blank CSVerInputOrig is filled, so a version already on the record is
               // kept. CSVerDerived on the next line is always overwritten.
               CS.SetItemValue(naaccrrecord, "CSVerInputOrig", codeversion);
           }
           CS.SetItemValue(naaccrrecord, "CSVerDerived", codeversion);
           // Item 2937 is set by fixed index to the same version text, and is blanked again below
           // when ErrorCode is nonzero.
           naaccrrecord.NAACCRItems[2937].ItemValue = codeversion;

           //Copy the derived AJCC 7 values, or blank them when they are not calculated.
           if (CalculateAJCC7)
           {
               // Each derived item takes its matching stor_ field, trimmed of nulls by CardValue.
               // These names must match AJCC7Items so that the else branch and the failure block
               // blank the same set.
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7M", CS.CardValue(card.stor_ajcc7_m));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7MDes", CS.CardValue(card.stor_ajcc7_mdescr));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7N", CS.CardValue(card.stor_ajcc7_n));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7NDes", CS.CardValue(card.stor_ajcc7_ndescr));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7T", CS.CardValue(card.stor_ajcc7_t));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7TDes", CS.CardValue(card.stor_ajcc7_tdescr));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC7StGrp", CS.CardValue(card.stor_ajcc7_stage));
           }
           else
           {
               CS.ClearItems(naaccrrecord, AJCC7Items);
           }

           //Copy the derived AJCC 6 values, or blank them when they are not calculated.
           if (CalculateAJCC)
           {
               // The derived AJCC 6 items come from the stor_ fields without the ajcc7 prefix,
               // with stor_ajcc supplying the stage group.
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6M", CS.CardValue(card.stor_m));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6MDes", CS.CardValue(card.stor_mdescr));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6N", CS.CardValue(card.stor_n));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6NDes", CS.CardValue(card.stor_ndescr));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6T", CS.CardValue(card.stor_t));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6TDes", CS.CardValue(card.stor_tdescr));
               CS.SetItemValue(naaccrrecord, "DerivedAJCC6StGrp", CS.CardValue(card.stor_ajcc));
           }
           else
           {
               CS.ClearItems(naaccrrecord, AJCC6Items);
           }

           //Summary stages.
           CS.SetItemValue(naaccrrecord, "DerivedSS1977", CalculateSEER1977 ? CS.CardValue(card.stor_ss77) : string.Empty);
           // A summary stage that is switched off is written as empty rather than left alone, so a
           // value from an earlier run does not remain on the record.
           CS.SetItemValue(naaccrrecord, "DerivedSS2000", CalculateSEER2000 ? CS.CardValue(card.stor_ss2000) : string.Empty);

           // These three flag items are set to "1" on every call that reaches this point, whatever
           // the Calculate flags or ErrorCode are.
           CS.SetItemValue(naaccrrecord, "DerivedTNMFlag", "1");
           CS.SetItemValue(naaccrrecord, "DerivedSS77Flag", "1");
           CS.SetItemValue(naaccrrecord, "DerivedSS2000Flag", "1");

           //On any failure none of the derived values are kept.
           if (CS.DataCard.ErrorCode > 0)
           {
               // Any nonzero ErrorCode, even NONFAILMSG alone (1), blanks all 14 derived AJCC
               // items, both summary stages and item 2937. The version items and the three flags
               // written above stay as set.
               CS.ClearItems(naaccrrecord, AJCC7Items);
               CS.ClearItems(naaccrrecord, AJCC6Items);
               CS.SetItemValue(naaccrrecord, "DerivedSS1977", string.Empty);
               CS.SetItemValue(naaccrrecord, "DerivedSS2000", string.Empty);
               naaccrrecord.NAACCRItems[2937].ItemValue = string.Empty;
           }

           // Returned as a uint straight from DataCard, which holds the card Calculate returned.
           // Passing it to SummarizeErrorCode, which widens it to long, gives the readable text.
           return CS.DataCard.ErrorCode;
       }
    }


}
