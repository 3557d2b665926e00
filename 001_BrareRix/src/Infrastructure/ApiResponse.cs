using System.Collections.Generic;

namespace BrareRix.Infrastructure
{
    /// <summary>
    /// Base of every API result. Errors and Message start empty, not null, because callers read
    /// Errors[0] and call Message.Equals without a null check.
    /// </summary>
    public class ApiResponse
    {
        public bool IsSuccess { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int ResponseStatusCode { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
