/*
 * Holds a fixed, process-wide list of firmware entries, each naming a device model with its
 * product version, restore file URL and SHA1. FirmwareService.WriteIOS11 reads this list in order,
 * copies each entry into a MobileDeviceSoftwareVersion, and writes one row per entry to the
 * iOS11Beta5 table. Every entry gives ProductVersion 10.3.3. The list is a public static field
 * that is not read-only, so any code that adds, removes or edits entries changes what WriteIOS11
 * writes from then on.
 */
using System.Collections.Generic;

namespace RepairSystem.Firmware
{
    /// <summary>
    /// iOS 11系统信息
    /// </summary>
    public  class iOS11
    {
        /// <summary>
        /// Adds the device model to FirmwareInfo so that each entry in the list names the model it
        /// serves.
        /// </summary>
        public class FirmwareInfoEx:FirmwareInfo
        {
            /// <summary>
            /// WriteIOS11 copies this value to MobileDeviceSoftwareVersion.DeviceType, not into
            /// Info. The new FirmwareInfo it builds gets only BuildVersion, FirmwareSHA1,
            /// FirmwareURL and ProductVersion, so this field ends up in the DeviceType column.
            /// </summary>
            public string DeviceType { get; set; }
        }

        /// <summary>
        /// Several models share one restore file, so URL and SHA1 pairs repeat across entries.
        /// iPad6,3 and iPad6,4 appear twice, both times with their own file, and WriteIOS11 writes
        /// both rows. No entry sets BuildVersion, so that column stays empty in the database.
        /// </summary>
        public static List<FirmwareInfoEx> iOS11Firmwares = new List<FirmwareInfoEx>()
        {
            new FirmwareInfoEx(){DeviceType="iPhone9,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20091-20170628-9EE61872-5A9D-11E7-9A0D-2253C344ED54/iPhone_7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="ea7750c4aefc1afc21cfed7d4d095fa259a6c403"},
            new FirmwareInfoEx(){DeviceType="iPhone9,3",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20091-20170628-9EE61872-5A9D-11E7-9A0D-2253C344ED54/iPhone_7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="ea7750c4aefc1afc21cfed7d4d095fa259a6c403"},
             new FirmwareInfoEx(){DeviceType="iPhone9,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20071-20170628-9EDC4F04-5A9D-11E7-BD60-2053C344ED54/iPhone_7Plus_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="ec574144bf9356971591914139729efb831ab2c4"},
              new FirmwareInfoEx(){DeviceType="iPhone9,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20071-20170628-9EDC4F04-5A9D-11E7-BD60-2053C344ED54/iPhone_7Plus_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="ec574144bf9356971591914139729efb831ab2c4"},
              new FirmwareInfoEx(){DeviceType="iPhone8,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20179-20170628-9EE3714E-5A9D-11E7-8D63-2F53C344ED54/iPhone_4.0_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="e25546848a6650305bffcdaab1e4b1cabe5ca8b4"},
               new FirmwareInfoEx(){DeviceType="iPhone7,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20203-20170628-9EE5C0A2-5A9D-11E7-A827-3353C344ED54/iPhone_4.7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="3357ab2ca68bad6b5776158e0f01f7ce1baa19f1"},
                new FirmwareInfoEx(){DeviceType="iPhone8,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20203-20170628-9EE5C0A2-5A9D-11E7-A827-3353C344ED54/iPhone_4.7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="3357ab2ca68bad6b5776158e0f01f7ce1baa19f1"},
                 new FirmwareInfoEx(){DeviceType="iPhone8,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20139-20170628-9EDFC0C6-5A9D-11E7-B6A7-2853C344ED54/iPhone_5.5_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="56a7b72ed3df36b4f96ee67ad03416334e5b5372"},
                  new FirmwareInfoEx(){DeviceType="iPhone7,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20139-20170628-9EDFC0C6-5A9D-11E7-B6A7-2853C344ED54/iPhone_5.5_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="56a7b72ed3df36b4f96ee67ad03416334e5b5372"},
                   new FirmwareInfoEx(){DeviceType="iPhone6,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20179-20170628-9EE3714E-5A9D-11E7-8D63-2F53C344ED54/iPhone_4.0_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="e25546848a6650305bffcdaab1e4b1cabe5ca8b4"},
                    new FirmwareInfoEx(){DeviceType="iPhone6,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20179-20170628-9EE3714E-5A9D-11E7-8D63-2F53C344ED54/iPhone_4.0_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="e25546848a6650305bffcdaab1e4b1cabe5ca8b4"},
                     new FirmwareInfoEx(){DeviceType="iPod7,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20220-20170628-9EE2E59E-5A9D-11E7-B446-3553C344ED54/iPodtouch_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="966ff2c3503438bd2262ac933d9f0c9b50642c5a"},
                      new FirmwareInfoEx(){DeviceType="iPad4,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20126-20170628-9EDB244E-5A9D-11E7-9216-2653C344ED54/iPad_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="350af3e4bf636d646ef1e4efaee5c57a8d4c56f0"},
                       new FirmwareInfoEx(){DeviceType="iPad4,5",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20126-20170628-9EDB244E-5A9D-11E7-9216-2653C344ED54/iPad_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="350af3e4bf636d646ef1e4efaee5c57a8d4c56f0"},
                        new FirmwareInfoEx(){DeviceType="iPad4,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20126-20170628-9EDB244E-5A9D-11E7-9216-2653C344ED54/iPad_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="350af3e4bf636d646ef1e4efaee5c57a8d4c56f0"},
                         new FirmwareInfoEx(){DeviceType="iPad4,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20126-20170628-9EDB244E-5A9D-11E7-9216-2653C344ED54/iPad_64bit_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="350af3e4bf636d646ef1e4efaee5c57a8d4c56f0"},
                          new FirmwareInfoEx(){DeviceType="iPad6,3",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20225-20170628-9EDBAC48-5A9D-11E7-83A8-3653C344ED54/iPadPro_9.7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="2d8ecba90fa784abaa26f4b414f4d92e534bdd8d"},
                           new FirmwareInfoEx(){DeviceType="iPad6,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20225-20170628-9EDBAC48-5A9D-11E7-83A8-3653C344ED54/iPadPro_9.7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="2d8ecba90fa784abaa26f4b414f4d92e534bdd8d"},
                            new FirmwareInfoEx(){DeviceType="iPad6,11",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20210-20170628-9EE7AEE4-5A9D-11E7-BAA8-3453C344ED54/iPad_6,11_iPad_6,12_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="c60360ef51ff07b0cd83dca923b9cffdcbad8c44"},
                             new FirmwareInfoEx(){DeviceType="iPad6,12",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20210-20170628-9EE7AEE4-5A9D-11E7-BAA8-3453C344ED54/iPad_6,11_iPad_6,12_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="c60360ef51ff07b0cd83dca923b9cffdcbad8c44"},
                              new FirmwareInfoEx(){DeviceType="iPad6,3",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20225-20170628-9EDBAC48-5A9D-11E7-83A8-3653C344ED54/iPadPro_9.7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="2d8ecba90fa784abaa26f4b414f4d92e534bdd8d"},
                               new FirmwareInfoEx(){DeviceType="iPad6,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20225-20170628-9EDBAC48-5A9D-11E7-83A8-3653C344ED54/iPadPro_9.7_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="2d8ecba90fa784abaa26f4b414f4d92e534bdd8d"},
                                new FirmwareInfoEx(){DeviceType="iPad7,3",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20173-20170628-9EE85E34-5A9D-11E7-89C4-2D53C344ED54/iPad_7,3_iPad_7,4_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="7d13d392aaad06d55859f4e22fc8a0e696bc343e"},
                                 new FirmwareInfoEx(){DeviceType="iPad7,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20173-20170628-9EE85E34-5A9D-11E7-89C4-2D53C344ED54/iPad_7,3_iPad_7,4_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="7d13d392aaad06d55859f4e22fc8a0e696bc343e"},
                                  new FirmwareInfoEx(){DeviceType="iPad7,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20252-20170628-9EED3B84-5A9D-11E7-9F05-3753C344ED54/iPad_7,1_iPad_7,2_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="6ee92448fc74470d90d8345748d3930c1203ada9"},
                                   new FirmwareInfoEx(){DeviceType="iPad7,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20252-20170628-9EED3B84-5A9D-11E7-9F05-3753C344ED54/iPad_7,1_iPad_7,2_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="6ee92448fc74470d90d8345748d3930c1203ada9"},
                                    new FirmwareInfoEx(){DeviceType="iPad6,7",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20187-20170628-9EDDA8EA-5A9D-11E7-AE81-3153C344ED54/iPadPro_12.9_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="66db0576e948bce71b0073c007c05d76639869c3"},
                                     new FirmwareInfoEx(){DeviceType="iPad6,8",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20187-20170628-9EDDA8EA-5A9D-11E7-AE81-3153C344ED54/iPadPro_12.9_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="66db0576e948bce71b0073c007c05d76639869c3"},
                                      new FirmwareInfoEx(){DeviceType="iPad5,1",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20125-20170628-9EE3ABDC-5A9D-11E7-A1A8-2453C344ED54/iPad_64bit_TouchID_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="9d63eac9fb430a879c6b7e2e27ce811f630b72ea"},
                                       new FirmwareInfoEx(){DeviceType="iPad5,2",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20125-20170628-9EE3ABDC-5A9D-11E7-A1A8-2453C344ED54/iPad_64bit_TouchID_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="9d63eac9fb430a879c6b7e2e27ce811f630b72ea"},
                                        new FirmwareInfoEx(){DeviceType="iPad5,3",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20125-20170628-9EE3ABDC-5A9D-11E7-A1A8-2453C344ED54/iPad_64bit_TouchID_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="9d63eac9fb430a879c6b7e2e27ce811f630b72ea"},
                                         new FirmwareInfoEx(){DeviceType="iPad5,4",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-20125-20170628-9EE3ABDC-5A9D-11E7-A1A8-2453C344ED54/iPad_64bit_TouchID_10.3.3_14G5057a_Restore.ipsw",FirmwareSHA1="9d63eac9fb430a879c6b7e2e27ce811f630b72ea"},
                                          new FirmwareInfoEx(){DeviceType="iPad4,7",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-18509-20170622-4D26220C-55F2-11E7-A990-9CDBC244ED54/iPad_64bit_TouchID_10.3.3_14G5053a_Restore.ipsw",FirmwareSHA1="bbde7bf709e3f057fbd1f0068f64621a26471d4a"},
                                           new FirmwareInfoEx(){DeviceType="iPad4,8",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-18509-20170622-4D26220C-55F2-11E7-A990-9CDBC244ED54/iPad_64bit_TouchID_10.3.3_14G5053a_Restore.ipsw",FirmwareSHA1="bbde7bf709e3f057fbd1f0068f64621a26471d4a"},
                                            new FirmwareInfoEx(){DeviceType="iPad4,9",ProductVersion="10.3.3",FirmwareURL="http://appldnld.apple.com/ios10.3.3seeds/091-18509-20170622-4D26220C-55F2-11E7-A990-9CDBC244ED54/iPad_64bit_TouchID_10.3.3_14G5053a_Restore.ipsw",FirmwareSHA1="bbde7bf709e3f057fbd1f0068f64621a26471d4a"},
        };
    }
}
