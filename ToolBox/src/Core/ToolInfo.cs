/*
 * Plain serializable record that describes one recommended tool: its identifiers, name, version,
 * download link, size, platform, description text and images, with no logic of its own.
 */
using System;
using System.Windows.Media;

namespace ToolBox.Core
{
    [Serializable]
    public class ToolInfo
    {
        public int Recommend_id { get; set; }
        public int Parent_id { get; set; }
        public int Software_id { get; set; }
        public int Language_id { get; set; }
        public string Software_name { get; set; }
        public string Software_version { get; set; }
        public string Software_downloadurl { get; set; }
        public string Software_size { get; set; }
        public string Software_platform { get; set; }
        /// <summary>
        /// Holds an already loaded image rather than text, so a view can bind to it directly.
        /// </summary>
        public ImageSource Software_logourl { get; set; }
        public string Software_description { get; set; }
        public string Software_installname { get; set; }
        public string More_link { get; set; }
        public bool Mark_new { get; set; }
        public ImageSource Qrcode_imgurl { get; set; }
    }
}
