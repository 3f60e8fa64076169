/*
 * Declares the message identifier enums. Members take consecutive values from zero in declaration
 * order, so inserting or reordering one shifts every later value.
 */
using System.Runtime.Serialization.Formatters.Binary;

namespace BridaBex
{
    public enum PackageID
    {
        /// <summary>
        /// Value zero, which is also the default of any unassigned PackageID.
        /// </summary>
        REP_UNKNOWN,
        //IO数据交换
        ADP_REQ_INIT,
        CNC_REP_INIT,
        ADP_REQ_READ,
        CNC_REP_READ,
        ADP_REQ_WRITE,
        CNC_REP_WRITE,
        ADP_REQ_OPENDATAVIEW,
        CNC_REP_OPENDATAVIEW,
        ADP_REQ_CLOSEDATAVIEW,
        CNC_REP_CLOSEDATAVIEW,
        CNC_PUB_LOG,
        CNC_PUB_DATAVIEW,
        CNC_REQ_DEVICEQRVERCODE,
        ADP_REP_DEVICEQRVERCODE,
        ADP_REQ_SCRIPT,
        CNC_REP_SCRIPT,
    };
    public enum UnkonwnReason { UNKNOWN, EXCEPTION }
}
