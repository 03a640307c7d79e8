// Stand-in for the updater library's product model (no registry serves it).
using System.Collections.Generic;
using System.Linq;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// A product of the catalog with its packages.
    /// </summary>
    public class ProductRemote : ModelBase
    {
        private bool _isFiltered;
        private bool _areOtherVersionsActive;

        public string Name { get; set; }
        public string Description { get; set; }
        public List<AppPackage> Packages { get; set; } = new List<AppPackage>();
        public IEnumerable<AppPackage> InstalledPackages => Packages.Where(i_X => i_X.IsInstalled);
        public bool IsFiltered { get => _isFiltered; set => Set(ref _isFiltered, value); }
        public bool AreOtherVersionsActive { get => _areOtherVersionsActive; set => Set(ref _areOtherVersionsActive, value); }
    }
}
