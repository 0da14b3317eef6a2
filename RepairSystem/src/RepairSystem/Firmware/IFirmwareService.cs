namespace RepairSystem.Firmware
{
    /// <summary>
    /// Firmware lookup for a device model, with notice of newer releases.
    /// </summary>
    public interface IFirmwareService
    {
        /// <summary>
        /// 新固件版本发布事件
        /// </summary>
        event NewFirmwareVersionEventHandle NewFirmwareVersionEvent;

        /// <summary>
        /// 检查新固件版本
        /// </summary>
        /// <param name="source">0表示从iOS固件库查询,表示从网络XML文件中查询</param>
        /// <param name="deviceType">固件类型 如 iPhone8,1表示iPhone6S</param>
        /// <returns></returns>
        bool CheckNewFirmwareVersion(string source, string deviceType);

        /// <summary>
        /// 获取最新固件版本
        /// 该函数在事件NewFirmwareVersionEvent的监听函数中调用
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        MobileDeviceSoftwareVersion GetLatestVersion(string deviceType);
    }
}
