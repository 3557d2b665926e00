using BrareRix.ViewModels;

namespace BrareRix.Services
{
    /// <summary>
    /// What the screens share while the app runs; nothing is stored.
    /// </summary>
    public class CacheService : ICacheService
    {
        public UserInfo UserInfo { get; set; }
        public bool CanBackToEnterPin { get; set; }
        public double AvailableAmount { get; set; }
        public double SavingAmount { get; set; }
        public string Currency { get; set; }
        public bool HasNewDream { get; set; }
    }
}
