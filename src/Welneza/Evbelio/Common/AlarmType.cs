namespace Welneza.Evbelio.Common
{
  /// <summary>
  /// Values below 100 are Evbelio alarms and values from 100 are Ecm alarms; new members must keep
  /// to their range.
  /// </summary>
  public enum AlarmType : byte
  {
    EvbelioNoConnection = 0,

    EvbelioBadConnection = 1,

    EvbelioLowOnDiskSpace = 2,

    EvbelioOutOfMemory = 3,

    EvbelioOutOfCpu = 4,

    EvbelioWebsiteNotAvailable = 5,

    EvbelioAlarmMonitorNotRunning = 6,
    EvbelioLowPowerStatus = 7,

    EcmNoRequest = 100,

    EcmPowerSettingDeviation = 101,

    EcmNoEndexData = 102,

    EcmNoTennetData = 103,

    EcmNoApxData = 104,

    EcmDataCrawlerNotRunning = 105,

    EcmFileShareServerNotRunning = 106,

    EcmServerNotRunning = 107,

    EcmClientNotRunning = 108,
    EcmSystemEvent = 109
  }
}
