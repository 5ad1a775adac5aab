/*
 * Reads plugin locale XML files named resources_<culture>.xml from the plugin's Resources folder
 * and writes their strings into the locale string resource table for each language.
 * ReadAndInstallAsync first parses every file into a map from resource name to per-culture values.
 * It then loads the matching stored rows in one query, picks a value per language with culture
 * fallbacks, and batches the inserts and optional updates. InstallAsync overwrites existing rows,
 * UpdateAsync does so only when asked, and UnInstallAsync deletes by name substring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;

/// <summary>
/// Install and uninstall plugin locales
/// </summary>
public class InstallLocaleResources
{
    /// <summary>
    /// Install plugin locales
    /// </summary>
    public static async Task InstallAsync() => await ReadAndInstallAsync(true);

    /// <summary>
    /// Update plugin locales
    /// </summary>
    /// <param name="overwriteExisting">A value indicating whether to overwrite existing resources</param>
    public static async Task UpdateAsync(bool overwriteExisting = false) => await ReadAndInstallAsync(overwriteExisting);

    /// <summary>
    /// isUpdateIfFound only decides whether rows that already exist for the same name and language
    /// get their value replaced; missing rows are inserted either way.
    /// </summary>
    private static async Task ReadAndInstallAsync(bool isUpdateIfFound)
    {
        var localesPath = $"{PluginLog.Folder}/Resources";

        var languageService = EngineContext.Current.Resolve<ILanguageService>();
        var localeStringResourceRepository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

        var allLanguages = await languageService.GetAllLanguagesAsync(true);
        // With no languages there is nothing to attach values to, so the files are not even read.
        if (!allLanguages.Any())
            return;

        var localeFiles = fileProvider.EnumerateFiles(fileProvider.MapPath(localesPath), "resources_*.xml", topDirectoryOnly: true);
        // Keys compare case-insensitively, so names that differ only in case, even across files,
        // collect into one list under the first spelling seen.
        var localeResourcesFiles = new Dictionary<string, List<LocaleResourceValue>>(StringComparer.OrdinalIgnoreCase);

        foreach (var filePath in localeFiles)
        {
            var fileName = Path.GetFileName(filePath);

            // 19 is the 10-character prefix plus a 5-character culture plus ".xml", so
            // resources_en-US.xml is the shortest accepted name.
            if (!fileName.StartsWith("resources_", StringComparison.InvariantCultureIgnoreCase)
                || fileName.Length < 19)
                continue;

            // Takes the five characters right after the prefix, e.g. "en-US" from
            // resources_en-US.xml.
            var languageCode = fileName.Substring(10, 5);
            var resourceName = string.Empty;

            using var reader = new System.Xml.XmlTextReader(filePath);

            // read
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element when reader.Name == "LocaleResource":

                        var nameAttribute = reader.GetAttribute("Name");
                        // This continue moves on to the next XML node, leaving resourceName as it
                        // was.
                        if (string.IsNullOrWhiteSpace(nameAttribute))
                            continue;

                        resourceName = nameAttribute.Trim();
                        break;

                    case System.Xml.XmlNodeType.Text:
                    case System.Xml.XmlNodeType.CDATA:

                        // ignore input if we don't have data
                        if (!string.IsNullOrWhiteSpace(reader.Value) && !string.IsNullOrWhiteSpace(resourceName))
                        {
                            var locale = new LocaleResourceValue { LanguageCulture = languageCode, LocaleValue = reader.Value.Trim() };

                            if (localeResourcesFiles.TryGetValue(resourceName, out var localesByLanguage))
                                localesByLanguage.Add(locale);
                            else
                                localeResourcesFiles[resourceName] = [locale];
                        }

                        // Cleared even when the text was blank, so only the first text or CDATA
                        // node after a named element can supply its value.
                        resourceName = string.Empty;
                        break;

                    case System.Xml.XmlNodeType.EndElement:
                        // Any closing tag drops the current name, so text outside a LocaleResource
                        // element is never assigned to it.
                        resourceName = string.Empty;
                        break;
                }
            }
        }

        if (localeResourcesFiles.Count == 0)
            return;

        // Preload all matching locales in one query (avoid N+1).
        // We do this by selecting only locales whose ResourceName is in our list.
        var resourceNameSet = localeResourcesFiles.Keys.ToList();
        var existingLocales = localeStringResourceRepository
            .Table
            .Where(r => resourceNameSet.Contains(r.ResourceName))
            .ToList();

        // index: (name, languageId) -> locale
        var existingLookup = existingLocales.ToLookup(r => (r.ResourceName.ToLowerInvariant(), r.LanguageId));

        var toInsert = new List<LocaleStringResource>();
        var toUpdate = new List<LocaleStringResource>();

        foreach (var (resourceNameKey, localesByLanguage) in localeResourcesFiles)
        {
            foreach (var lang in allLanguages)
            {
                // Resolve best locale value without First() exceptions
                var languagePrefix = (lang.LanguageCulture ?? string.Empty).Split('-')[0];

                // Fallback order is exact culture, then any culture sharing the prefix (a pt-PT
                // file for a pt-BR language), then en-US, then the first value read for that name.
                var localeValue =
                    localesByLanguage.FirstOrDefault(l =>
                        l.LanguageCulture.Equals(lang.LanguageCulture, StringComparison.InvariantCultureIgnoreCase)
                    )?.LocaleValue
                    ?? localesByLanguage.FirstOrDefault(l =>
                        !string.IsNullOrEmpty(languagePrefix)
                        && l.LanguageCulture.StartsWith($"{languagePrefix}-", StringComparison.InvariantCultureIgnoreCase)
                    )?.LocaleValue
                    ?? localesByLanguage.FirstOrDefault(l =>
                        l.LanguageCulture.Equals("en-US", StringComparison.InvariantCultureIgnoreCase)
                    )?.LocaleValue
                    ?? localesByLanguage.FirstOrDefault()?.LocaleValue;

                // No usable value means this language gets no row and its existing row stays
                // untouched.
                if (string.IsNullOrWhiteSpace(localeValue))
                    continue;

                // Both sides are lowercased, so a stored row differing from the file only in name
                // case still counts as existing.
                var existing = existingLookup[(resourceNameKey.ToLowerInvariant(), lang.Id)].FirstOrDefault();

                if (existing is null)
                {
                    // New rows keep the name spelling used as the dictionary key.
                    toInsert.Add(new LocaleStringResource
                    {
                        LanguageId = lang.Id,
                        ResourceName = resourceNameKey,
                        ResourceValue = localeValue
                    });

                    continue;
                }

                if (!isUpdateIfFound)
                    continue;

                existing.ResourceValue = localeValue;
                toUpdate.Add(existing);
            }
        }

        // Inserts and updates each go to the repository as one batch, inserts first.
        if (toInsert.Any())
            await localeStringResourceRepository.InsertAsync(toInsert, true);

        if (toUpdate.Any())
            await localeStringResourceRepository.UpdateAsync(toUpdate, true);
    }

    /// <summary>
    /// Delete plugin locales
    /// </summary>
    /// <param name="languageResourceMask">Resource mask, part of the resource name</param>
    public static async Task UnInstallAsync(string languageResourceMask)
    {
        if (string.IsNullOrWhiteSpace(languageResourceMask))
            return;

        // delete locales
        var localeRepository = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>();
        // Matching is a substring test anywhere in the name, so the mask "Plugins.X" also removes
        // "Plugins.XY.Title".
        var localeList = localeRepository.Table.Where(l => l.ResourceName.Contains(languageResourceMask)).ToList();
        foreach (var locale in localeList)
        {
            // Each matched row is deleted with its own awaited call.
            await localeRepository.DeleteAsync(locale);
        }
    }

    /// <summary>
    /// One culture and value pair read from a file, grouped per resource name in
    /// ReadAndInstallAsync.
    /// </summary>
    private class LocaleResourceValue
    {
        public string LanguageCulture { get; set; }

        public string LocaleValue { get; set; }
    }
}
