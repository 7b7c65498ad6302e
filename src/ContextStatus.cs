using System;
using System.Reflection;
using System.Linq;

namespace DRAVEVIA.CIU.Contexts
{
    /* 
     * System Status Message(60)
     * 
     * <Frame direction = 'Send' content ='Packages Header' PackageLength='60Byte'>
         < Field name = 'Reserved' start = '00:00' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:08' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '00:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:00' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:08' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '01:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:00' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:08' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '02:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:00' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:08' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '03:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:00' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:08' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '04:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:00' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:08' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '05:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'ACCS_CMS' field_chs = 'ACCS_CMS' field_eng = 'ACCS_CMS' start = '05:40' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
       inLog = 'Show' inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'ACCS_CMSH' field_chs = 'ACCS_CMSH' field_eng = 'ACCS_CMSH' start = '05:41' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'ACCS_WSTUI' field_chs = 'ACCS_WSTUI' field_eng = 'ACCS_WSTUI' start = '05:42' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'VMS_LORS' field_chs = 'VMS_LORS' field_eng = 'VMS_LORS' start = '05:43' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
       inLog = 'Show' inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'VMS_CABIN' field_chs = 'VMS_CABIN' field_eng = 'VMS_CABIN' start = '05:44' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'TDSP' field_chs = 'TDSP' field_eng = 'TDSP' start = '05:45' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show' inLog = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'LCMS' field_chs = 'LCMS' field_eng = 'LCMS' start = '05:46' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show' inLog = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'ACCS_CONSOLE' field_chs = 'ACCS_CONSOLE' field_eng = 'ACCS_CONSOLE' start = '05:40' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
       inLog = 'Show' inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'ROC_CONTROL' field_chs = 'ROC_CONTROL' field_eng = 'ROC_CONTROL' start = '05:41' bits = '8' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
       inLog = 'Show' inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '-1' desc = '网络断开' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1..254' desc = '网络连通' />
         </ Field >
         < Field name = 'ROC_VIEW' field_chs = 'ROC_VIEW' field_eng = 'ROC_VIEW' start = '05:42' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'ACOC_CONTROL' field_chs = 'ACOC_CONTROL' field_eng = 'ACOC_CONTROL' start = '05:43' bits = '8' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
       inLog = 'Show' inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '-1' desc = '网络断开' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1..254' desc = '网络连通' />
         </ Field >
         < Field name = 'ACOC_VIEW' field_chs = 'ACOC_VIEW' field_eng = 'ACOC_VIEW' start = '05:44' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'ACCS_QCMS' field_chs = 'ACCS_QCMS' field_eng = 'ACCS_QCMS' start = '05:40' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show'
       inLog = 'Show' inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'WMS_PT' field_chs = 'WMS_PT' field_eng = 'WMS_PT' start = '05:41' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show' inLog = 'Show'
       inTcpDump = 'Show' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'WMS_ST' field_chs = 'WMS_ST' field_eng = 'WMS_ST' start = '05:42' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show' inLog = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'WMS_LP' field_chs = 'WMS_LP' field_eng = 'WMS_LP' start = '05:43' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show' inLog = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'CNRS' field_chs = 'CNRS' field_eng = 'CNRS' start = '05:44' bits = '1' type = 'Hex' value = '00' mode = '通讯状态' rank = '2' view = 'Show' inLog = 'Show'
base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' field_eng = '通讯状态' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'Reserved' start = '05:52' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '06:16' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '06:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '06:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '06:40' bits = '8' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'Reserved' start = '06:48' bits = '8' offset = '0' valuerange = '0.00到1.00' >
			< Value enum = '是否通讯' value = '0' desc = '网络断开(客户端通讯时断开)' />
			< Value enum = '是否通讯' value = '1' desc = '网络连通(客户端通讯时连通)' />
         </ Field >
         < Field name = 'Reserved' start = '06:56' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Version: Major ver

sion' start = '07:00' bits = '8' type = 'Hex' value = '04' mode = '版本' rank = '9' view = 'Show' inLog = 'Show'
       inTcpDump = 'Show' group = 'VersionInfo' base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到10.00' />
         < Field name = 'Version: Minor version' start = '07:08' bits = '8' type = 'Hex' value = '00' mode = '版本' rank = '9' view = 'Show' inLog = 'Show' inTcpDump = 'Show' group = 'VersionInfo'
       base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到10.00' />
         < Field name = 'Version: Build number' start = '07:16' bits = '8' type = 'Hex' value = '00' mode = '版本' rank = '9' view = 'Show' inLog = 'Show' inTcpDump = 'Show' group = 'VersionInfo'
       base = 'Dec' byteOrder = 'Normal' offset = '0' valuerange = '0.00到10.00' />
         < Field name = 'Reserved' start = '07:24' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '07:32' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '07:40' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '07:48' bits = '8' type = 'Hex' value = '00' />
         < Field name = 'Reserved' start = '07:56' bits = '8' type = 'Hex' value = '00' />
       </ Frame >
     */
    class ContextStatus
    {
        /// <summary>
        /// Fixed frame size of the status message. Bytes 56 to 59 carry the version, and every byte
        /// no setter writes stays 0.
        /// </summary>
        internal const int LENGTH = 60;

        /// <summary>
        /// A status byte of 1 means connected and 255 means down. A byte still at 0 has either
        /// never been set or, for the started overloads, belongs to a running server with no
        /// client.
        /// </summary>
        const int NETWORK_UP = 1;
        const int NETWORK_DOWN = 255;
        /// <summary>
        /// Capping client values at 254 keeps a running server from ever reporting 255, which would
        /// read as down.
        /// </summary>
        const int MAX_CLIENT_NUMBER = 254;
        internal ContextStatus()
        {
            Payload = new byte[LENGTH];
            // The version comes from the executing assembly, the one that holds this class.
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Each part is cast to byte, keeping only its low 8 bits in an unchecked context, so a
            // build number of 300 is sent as 44.
            Payload[56] = (byte)ver.Major;
            Payload[57] = (byte)ver.Minor;
            Payload[58] = (byte)ver.Build;
            Payload[59] = (byte)ver.Revision;
        }

        /// <summary>
        /// The getter hands out the array the setters write into, not a copy. Offsets 40 to 46 are
        /// reused across the ACCS, OCCS and ECCS groups. For example, SetStatus_ACCS_CMSH,
        /// SetStatus_ACCS_CONSOLE and SetStatus_ACCS_QCMS all write byte 40, so mixing setters of
        /// different groups on one instance lets the last call win.
        /// </summary>
        internal byte[] Payload { get; }

        #region ACCS
        /// <summary>
        /// ACCS_CMSH: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACCS_CMSH(bool connected) => Payload[40] = FormatStatus(connected);

        /// <summary>
        /// ACCS_CMSL: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACCS_CMSL(bool connected) => Payload[41] = FormatStatus(connected);

        /// <summary>
        /// ACCS_WSTUI: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACCS_WSTUI(bool connected) => Payload[42] = FormatStatus(connected);

        /// <summary>
        /// VMS_LORS: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_VMS_LORS(bool started, bool connected) => Payload[43] = FormatStatus(started, connected ? 1 : 0);

        /// <summary>
        /// VMS_CABIN: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_VMS_CABIN(bool started, bool connected) => Payload[44] = FormatStatus(started, connected ? 1 : 0);

        /// <summary>
        /// TDSP: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_TDSP(bool started, bool connected) => Payload[45] = FormatStatus(started, connected ? 1 : 0);

        /// <summary>
        /// LCMS: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_LCMS(bool connected) => Payload[46] = FormatStatus(connected);
        #endregion ACCS

        #region OCCS
        /// <summary>
        /// ACCS_CONSOLE: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACCS_CONSOLE(bool connected) => Payload[40] = FormatStatus(connected);

        /// <summary>
        /// ROC_CONTROL: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ROC_CONTROL(bool started, bool connected) => Payload[41] = FormatStatus(started, connected?1:0);

        /// <summary>
        /// ROC_VIEW: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ROC_VIEW(bool started, bool connected) => Payload[42] = FormatStatus(started, connected ? 1 : 0);

        /// <summary>
        /// ACOC_CONTROL: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACOC_CONTROL(bool started, bool connected) => Payload[43] = FormatStatus(started, connected ? 1 : 0);

        /// <summary>
        /// ACOC_VIEW: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACOC_VIEW(bool started, bool connected) => Payload[44] = FormatStatus(started, connected ? 1 : 0);
        #endregion OCCS

        #region ECCS
        /// <summary>
        /// ACCS_QCMS: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_ACCS_QCMS(bool connected) => Payload[40] = FormatStatus(connected);

        /// <summary>
        /// WMS_PT: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_WMS_PT(bool connected) => Payload[41] = FormatStatus(connected);

        /// <summary>
        /// WMS_ST: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_WMS_ST(bool connected) => Payload[42] = FormatStatus(connected);

        /// <summary>
        /// WMS_LP: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_WMS_LP(bool connected) => Payload[43] = FormatStatus(connected);

        /// <summary>
        /// CNRS: 网络连通 = 0x01, 网络断开 = 0xFF
        /// </summary>
        /// <param name="connected"></param>
        internal void SetStatus_CNRS(bool connected) => Payload[44] = FormatStatus(connected);
        #endregion ECCS

        /// <summary>
        /// Single-link status: true gives 1, false gives 255, and 0 never results.
        /// </summary>
        private byte FormatStatus(bool conn) => (byte)(conn ? NETWORK_UP : NETWORK_DOWN);
        /// <summary>
        /// For a server that may be stopped: not started gives 255 whatever the client value, and
        /// started gives the client value capped at 254. With the bool callers this means started
        /// and connected gives 1, started without a client gives 0, and stopped gives 255.
        /// </summary>
        private byte FormatStatus(bool start, int client) => (byte)(start ? Math.Min(client, MAX_CLIENT_NUMBER) : NETWORK_DOWN); 
    }
}
