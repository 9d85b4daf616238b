namespace TBWebLib
{
    // LogData: one entry of the user logbook
    public struct LogData
    {
        public string DataID;
        public string DataCode;
        public long DataKey;
        public string WorkType;
        public string Remark;
        public string UserID;
        public string UserName;
    }//LogData
}
