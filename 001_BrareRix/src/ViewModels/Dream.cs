/*
 * Result wrappers that pair an error message with either one Dream or a list of Dreams.
 */
using BrareRix.Models;
using System.Collections.Generic;

namespace BrareRix.ViewModels
{
    public class DreamData
    {
        public string ErrorMessage { get; set; }
        public Dream DreamsData { get; set; }
    }
    public class DreamListData
    {
        public string ErrorMessage { get; set; }
        public List<Dream> ListOfDreams { get; set; }
    }
}
