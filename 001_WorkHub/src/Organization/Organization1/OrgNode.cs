/*
 * Holds one node of an organization tree as plain settable properties: position and employee
 * details, a ParentId link and a Children list for the tree shape, and X, Y and SubtreeWidth
 * values for placing the node.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Text.Json;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Organization.Organization1
{
    public class OrgNode
    {
        public int Id { get; set; }
        public string PositionTitle { get; set; } = "";
        public string EmpName { get; set; } = "";
        /// <summary>
        /// EmpId has no initializer, so it starts as null, while the other string properties start
        /// as empty strings.
        /// </summary>
        public string EmpId { get; set; }
        public int SortOrder { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsExpanded { get; set; } = true;
        public int NodeCode { get; set; } = 0;
        public string EmpPhoto { get; set; } = "";
        /// <summary>
        /// ParentId and Level both start at 0, and nothing here keeps them in step with Children;
        /// whatever builds the tree must set all three.
        /// </summary>
        public int ParentId { get; set; } = 0;
        public int Level { get; set; } = 0;
        public List<OrgNode> Children { get; set; } = new List<OrgNode>();
        public double SubtreeWidth { get; set; } = 0;
    }
}
