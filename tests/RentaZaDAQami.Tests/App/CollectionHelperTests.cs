using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using Xunit;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// The collection rules the filtered and combined channel lists rely on, and the file types
    /// that drag-and-drop and the command line accept.
    /// </summary>
    public class CollectionHelperTests
    {
        [Fact]
        public void UpdateToMatchChangesOnlyWhatDiffers()
        {
            var collection = new ObservableCollection<string> { "a", "b", "c", "d" };
            var changes = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => changes.Add(e.Action);

            collection.UpdateToMatch(new[] { "d", "a", "e" });

            Assert.Equal(new[] { "d", "a", "e" }, collection);
            Assert.DoesNotContain(NotifyCollectionChangedAction.Reset, changes);
        }

        [Fact]
        public void UpdateToMatchWithAComparerSortsTheResult()
        {
            var collection = new ObservableCollection<int> { 5, 1 };

            collection.UpdateToMatch(new[] { 9, 1, 4 }, Comparer<int>.Default);

            Assert.Equal(new[] { 1, 4, 9 }, collection);
        }

        [Fact]
        public void AddSortedInsertsAfterEqualItems()
        {
            var collection = new ObservableCollection<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "first"),
                new KeyValuePair<int, string>(2, "first"),
                new KeyValuePair<int, string>(3, "first"),
            };
            var byKey = Comparer<KeyValuePair<int, string>>.Create((x, y) => x.Key.CompareTo(y.Key));

            collection.AddSorted(new KeyValuePair<int, string>(2, "second"), byKey);

            Assert.Equal("second", collection[2].Value);
            Assert.Equal(4, collection.Count);
        }

        [Fact]
        public void FileTypesFollowTheFileDialogExtensions()
        {
            Assert.True("/x/setup.AMICFG".IsConfigFile());
            Assert.True("/x/run.tdms".IsDataFile());
            Assert.True("/x/old.mcx".IsDataFile());
            Assert.True("/x/old.mcd".IsDataFile());
            Assert.False("/x/run.tdms_index".IsDataFile());
            Assert.False("/x/setup.amicfg".IsDataFile());
        }
    }
}
