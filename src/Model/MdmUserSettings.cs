/*
 * Holds a user's add-in settings: saved connections, display and save options, encrypted favorite
 * tables and an export folder. GetSettingValue renders one setting as text by key. Equals and
 * GetHashCode compare two settings objects by value.
 */
namespace SyreRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SyreRo.Controller;
    using SyreRo.Crypto;

    public class MdmUserSettings
    {
        public List<KeyValuePair<string, string>> Connections { get; set; }

        public bool HideAutoIncrementColumns { get; set; }

        public bool SaveEmptyValueAsNullWhenPossible { get; set; }

        public bool KeepSelectedFiltersAndSortingOnSave { get; set; }

        public bool TrimOnSave { get; set; }

        public bool ShowHiddenTables { get; set; }

        public bool ShowHiddenColumns { get; set; }

        public bool DisplayNullAsBlank { get; set; }

        public int PreloadFilterRowCountThreshold { get; set; }

        /// <summary>
        /// Kept in encrypted form. GetSettingValue decrypts it for the "MyFavorites" key, while
        /// Equals and GetHashCode use the encrypted text.
        /// </summary>
        public string MyFavoriteTables { get; set; }

        public bool ShowMyFavoritesByDefault { get; set; }

        public string ExportToFileFolder { get; set; }

        /// <summary>
        /// Returns a setting as text by key. Boolean settings become "1" or "0" through
        /// Convert.ToInt32, so TrimOnSave set to true gives "1". The threshold is returned as its
        /// decimal text, ExportToFileFolder is returned as is (null included), and an unmatched key
        /// gives an empty string.
        /// </summary>
        public string GetSettingValue(string key)
        {
            switch (key)
            {
                case nameof(HideAutoIncrementColumns):
                    return Convert.ToInt32(this.HideAutoIncrementColumns).ToString();
                case nameof(SaveEmptyValueAsNullWhenPossible):
                    return Convert.ToInt32(this.SaveEmptyValueAsNullWhenPossible).ToString();
                case nameof(KeepSelectedFiltersAndSortingOnSave):
                    return Convert.ToInt32(this.KeepSelectedFiltersAndSortingOnSave).ToString();
                case nameof(TrimOnSave):
                    return Convert.ToInt32(this.TrimOnSave).ToString();
                case nameof(ShowHiddenTables):
                    return Convert.ToInt32(this.ShowHiddenTables).ToString();
                case nameof(ShowHiddenColumns):
                    return Convert.ToInt32(this.ShowHiddenColumns).ToString();
                case nameof(DisplayNullAsBlank):
                    return Convert.ToInt32(this.DisplayNullAsBlank).ToString();
                case nameof(PreloadFilterRowCountThreshold):
                    return PreloadFilterRowCountThreshold.ToString();
                // This key differs from the property name: it is "MyFavorites" while the property
                // is MyFavoriteTables, so nameof would not match it.
                case "MyFavorites":
                    // A null or empty stored value returns an empty string without calling the
                    // decryptor.
                    if (string.IsNullOrEmpty(this.MyFavoriteTables))
                        return string.Empty;

                    // Decrypted with isRandomKeyUsed set to false; callers of this key receive the
                    // decrypted text.
                    return CryptoHelper.Decrypt(this.MyFavoriteTables, isRandomKeyUsed: false);
                case nameof(ShowMyFavoritesByDefault):
                    return Convert.ToInt32(this.ShowMyFavoritesByDefault).ToString();
                case nameof(ExportToFileFolder):
                    return ExportToFileFolder;
            }

            return string.Empty;
        }

        /// <summary>
        /// Compares every setting by value; the string settings use ordinary string equality, so
        /// case differences count.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Anything that is not an MdmUserSettings, including null, is unequal.
            if (!(obj is MdmUserSettings other))
                return false;

            // Connections are compared regardless of order, repeated pairs included. A null
            // Connections on either side throws.
            return
                this.Connections.Count == other.Connections.Count &&
                this.Connections.OrderBy(x => x.Key).ThenBy(x => x.Value).SequenceEqual(other.Connections.OrderBy(x => x.Key).ThenBy(x => x.Value)) &&
                this.HideAutoIncrementColumns == other.HideAutoIncrementColumns &&
                this.SaveEmptyValueAsNullWhenPossible == other.SaveEmptyValueAsNullWhenPossible &&
                this.KeepSelectedFiltersAndSortingOnSave == other.KeepSelectedFiltersAndSortingOnSave &&
                this.TrimOnSave == other.TrimOnSave &&
                this.ShowHiddenTables == other.ShowHiddenTables &&
                this.ShowHiddenColumns == other.ShowHiddenColumns &&
                this.DisplayNullAsBlank == other.DisplayNullAsBlank &&
                this.PreloadFilterRowCountThreshold == other.PreloadFilterRowCountThreshold &&
                this.MyFavoriteTables == other.MyFavoriteTables &&
                this.ShowMyFavoritesByDefault == other.ShowMyFavoritesByDefault &&
                this.ExportToFileFolder == other.ExportToFileFolder;
        }

        /// <summary>
        /// Keeps equal objects hashing alike: every field that Equals compares is added, except the
        /// connection contents, which Equals matches in any order.
        /// </summary>
        public override int GetHashCode()
        {
            // HashCode is a struct, so default gives a ready accumulator, and ToHashCode finishes
            // it.
            HashCode hash = default;
            // Connections is hashed by its count, as Equals compares its contents in any order.
            hash.Add(Connections?.Count);
            hash.Add(HideAutoIncrementColumns);
            hash.Add(SaveEmptyValueAsNullWhenPossible);
            hash.Add(KeepSelectedFiltersAndSortingOnSave);
            hash.Add(TrimOnSave);
            hash.Add(ShowHiddenTables);
            hash.Add(ShowHiddenColumns);
            hash.Add(DisplayNullAsBlank);
            hash.Add(PreloadFilterRowCountThreshold);
            hash.Add(MyFavoriteTables);
            hash.Add(ShowMyFavoritesByDefault);
            hash.Add(ExportToFileFolder);
            return hash.ToHashCode();
        }
    }
}
