/*
 * Holds display report data. DisplayInfoModel describes one monitor's record: its area and
 * workspace corners, EDID text, image size, active pixels, serial number, operating times and
 * effective DPI. It is tagged "displaystatus" by default. DisplayModel groups a list of those
 * records with the name and logged date of the file they came from.
 */
using System;
using System.Collections.Generic;

namespace APIConnector.Model
{
    /// <summary>
    /// Model class DisplayInfoModel
    /// </summary>
    public class DisplayInfoModel
    {
        /// <summary>
        /// Fixed tag that tells this payload apart from the other operationType values, such as
        /// "printlogstatus" and "sessionchange".
        /// </summary>
        public string operationType { get; set; } = "displaystatus";
        public string agent_version { get; set; } = string.Empty;
        public string tenant_id { get; set; }
        public DateTime log_time { get; set; }
        public string computer_name { get; set; }
        public string ipaddress { get; set; }
        public string ipaddress_v6 { get; set; }
        public string macaddress { get; set; }
        public string display_device_name { get; set; }
        public string device_path { get; set; }
        public int display_area_x1 { get; set; }
        public int display_area_y1 { get; set; }
        public int display_area_x2 { get; set; }
        public int display_area_y2 { get; set; }
        public int workspace_area_x1 { get; set; }
        public int workspace_area_y1 { get; set; }
        public int workspace_area_x2 { get; set; }
        public int workspace_area_y2 { get; set; }
        public bool is_primary { get; set; }
        public string edid_str { get; set; }
        public string display_name { get; set; }
        public int h_image_size { get; set; }
        public int v_image_size { get; set; }
        public int h_active_pixels { get; set; }
        public int v_active_pixels { get; set; }
        public string display_serial { get; set; }
        public DateTime operating_time_start { get; set; }
        public DateTime operating_time_end { get; set; }
        public int operating_time_duration { get; set; }
        public int effective_dpi_x { get; set; }
        public int effective_dpi_y { get; set; }

    }
    /// <summary>
    /// Holds one batch of display records with its source file; the constructor does not set
    /// tenantId, so it stays null until assigned.
    /// </summary>
    public class DisplayModel
    {
        public DateTime loggedDate { get; set; }
        public string loggedFileName { get; set; }
        public string tenantId { get; set; }

        /// <summary>
        /// list of DisplayInfoModel details
        /// </summary>
        public List<DisplayInfoModel> lstdisplayinfo { get; set; }

        /// <summary>
        /// The list is copied into a new List, so later adds or removes on the caller's list leave
        /// this batch unchanged, although both lists share the same record objects; a null list
        /// throws ArgumentNullException.
        /// </summary>
        public DisplayModel(List<DisplayInfoModel> lstDisplay, string filename, DateTime loggeddt) { loggedDate = loggeddt; loggedFileName = filename; lstdisplayinfo = new List<DisplayInfoModel>(lstDisplay); }
        
    }
}
