/*
 * Holds one print job: the printer, port, page counts, copies, job size and the user and computer
 * that printed it.
 */
using System;

namespace PCAgent.Model
{
    /// <summary>
    /// One print job of the daily print-count file; read back as APIConnector.Model.PrintcountInfoModel.
    /// </summary>
    public class PrintLogData
    {
        /// <summary>
        /// Defaults to "printlogstatus" so that each record carries its operation tag without the
        /// caller setting it.
        /// </summary>
        public string operationType { get; set; } = "printlogstatus";
        public string user_id { get; set; } = string.Empty;
        public DateTime print_time { get; set; }
        public string pc_username { get; set; } = string.Empty;
        public string printer_driver_name { get; set; } = string.Empty;
        public string port_name { get; set; } = string.Empty;
        public int quality { get; set; }
        public long color_count { get; set; }
        public long monochrome_count { get; set; }
        public long total_docpage_count { get; set; }
        public long total_jobpage_count { get; set; }
        public int icm_method { get; set; }
        public long copies { get; set; }
        public string computer_name { get; set; } = string.Empty;
        public long job_size { get; set; }
    }
}
