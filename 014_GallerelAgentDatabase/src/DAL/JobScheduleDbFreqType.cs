/*
 * Schedule frequency codes, each a distinct power of two, with no member for 2.
 */
namespace Gallerel.Agent.Database.DAL;

public enum JobScheduleDbFreqType
{
    Once = 1,//0×00000001
    Daily = 4,//0×00000004
    Weekly = 8,//0×00000008
    Monthly = 16, //0×00000010
    Months = 32, //0×00000020
    SQLStartup = 64, //0×00000040
    SQLIdle = 128 //0×00000080
}
