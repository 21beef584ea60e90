/*
 * Holds print-count report data. PrintcountInfoModel records one print job's color, monochrome,
 * page and copy counts, with the driver, port, quality, machine and agent version, under the
 * default tag "printlogstatus". Printcountmodel bundles a list of those records with the name and
 * logged date of the source file. Text fields start as empty strings and counts start at zero, so
 * an unfilled record has no null strings.
 */
using System;
using System.Collections.Generic;

namespace APIConnector.Model
{
    /// <summary>
    /// Model class PrintcountInfoModel
    /// </summary>
    public class PrintcountInfoModel
    { 
        public string operationType { get; set; } = "printlogstatus";
        public string user_id { get; set; } = string.Empty;
        public DateTime print_time { get; set; }
        public string pc_username { get; set; } = string.Empty;
        public string printer_driver_name { get; set; } = string.Empty;
        public string port_name { get; set; } = string.Empty;
        public string quality { get; set; } = string.Empty;
        public long color_count { get; set; }
        public long monochrome_count { get; set; }
        public long total_docpage_count { get; set; }
        public long total_jobpage_count { get; set; }
        public string icm_method { get; set; } = string.Empty;
        public long total_count { get; set; }
        public long copies { get; set; }
        public string computer_name { get; set; } = string.Empty;
        public string tenant_id { get; set; } = string.Empty;
        public long job_size { get; set; }
        public string pcagent_version { get; set; } = string.Empty;
    }
    public class Printcountmodel
    {
        public DateTime loggedDate { get; set; }
        public string loggedFileName { get; set; }
        public string tenantId { get; set; }
        public List<PrintcountInfoModel> lstprintinfo { get; set; }
        /// <summary>
        /// Copies the incoming list, so later changes to the caller's list do not reach this batch;
        /// a null list throws ArgumentNullException, and tenantId is left null.
        /// </summary>
        public Printcountmodel(List<PrintcountInfoModel> lstPrintcount, string filename, DateTime loggeddt) { this.loggedDate = loggeddt; this.loggedFileName = filename; this.lstprintinfo = new List<PrintcountInfoModel> (lstPrintcount); }     
    }
}
