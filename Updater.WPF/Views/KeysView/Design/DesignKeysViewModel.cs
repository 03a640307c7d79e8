/*
 * A design-time keys model: a subclass built through the parameterless base constructor that fills
 * Keys with two fixed sample entries for the designer.
 */
using System.Collections.Generic;
using GarrolorUpdater.Models;
using Updater.WPF.Services;

namespace Updater.WPF.Views.KeysView.Design
{
    public class DesignKeysViewModel : KeysViewModel
    {
        public DesignKeysViewModel()
        {
            Keys = new Dictionary<string, string>()
            {
                {"asdjfh laksjdhf lksajdhf", "This is the translation"},
                {"asdfsadf0adsfsadf-sadfsadf-sadfasdf-sdfsadf", "And this one"}
            };
        }
    }
}
