/*
 * Translates the WPF user interface at runtime from German source text into one of the supported
 * languages, and stores the chosen language in a JSON settings file. Initialize registers Loaded
 * class handlers so that each element is translated as it loads. SetLanguage and SetLanguageAsync
 * switch the process cultures, clear the translation cache and re-translate every tracked element
 * that is still alive. Translate first tries a direct catalog entry and then the placeholder
 * templates. ApplyObject keeps each element's first German text in a weak per-object table, so
 * later passes translate from that text rather than from an earlier translation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Schleifchenturnier.Wpf.Localization;

public static class LocalizationService
{
    /// <summary>
    /// Per-element record of the German source texts first captured for it. The weak table lets
    /// these records go away with their elements.
    /// </summary>
    private static readonly ConditionalWeakTable<DependencyObject, LocalizedValues> OriginalValues = new();
    /// <summary>
    /// Marks elements already in LocalizedObjects, so each one is added to the list only once,
    /// without keeping it alive.
    /// </summary>
    private static readonly ConditionalWeakTable<DependencyObject, RegistrationMarker> RegisteredObjects = new();
    /// <summary>
    /// Weak list of every element that has been localized, which language switches walk. It is
    /// guarded by LocalizedObjectsLock and pruned of dead entries in GetTrackedObjects.
    /// </summary>
    private static readonly List<WeakReference<DependencyObject>> LocalizedObjects = [];
    private static readonly object LocalizedObjectsLock = new();
    /// <summary>
    /// Maps a culture name to the position of that language in each template's Translations array.
    /// German has no entry because Translate returns German text unchanged before templates are
    /// tried.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, int> LanguageIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = 0,
        ["en-US"] = 0,
        ["en-GB"] = 0,
        ["es"] = 1,
        ["es-ES"] = 1,
        ["fr"] = 2,
        ["fr-FR"] = 2,
        ["pt"] = 3,
        ["pt-BR"] = 3,
        ["pt-PT"] = 3,
        ["zh"] = 4,
        ["zh-CN"] = 4,
        ["zh-Hans"] = 4,
        ["hi"] = 5,
        ["hi-IN"] = 5,
        ["ar"] = 6,
        ["ar-SA"] = 6,
        ["bn"] = 7,
        ["bn-BD"] = 7,
        ["ru"] = 8,
        ["ru-RU"] = 8
    };
    /// <summary>
    /// Sorted longest source first, so a more specific template is tried before a shorter one that
    /// might also match. Regex.Escape turns "{0}" into "\{0}", which is replaced with a lazy
    /// capture group, and the ^ and $ anchors force a whole-string match. Only the placeholders {0}
    /// to {2} become groups.
    /// </summary>
    private static readonly IReadOnlyList<(Regex Pattern, string[] Translations)> TemplatePatterns =
        LocalizationCatalog.Templates
            .OrderByDescending(item => item.Source.Length)
            .Select(item => (
                new Regex("^" + Regex.Escape(item.Source)
                    .Replace(@"\{0}", "(.+?)", StringComparison.Ordinal)
                    .Replace(@"\{1}", "(.+?)", StringComparison.Ordinal)
                    .Replace(@"\{2}", "(.+?)", StringComparison.Ordinal) + "$",
                    RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline),
                item.Translations))
            .ToArray();
    /// <summary>
    /// Caches results by exact source string for the current language only. Both language-switch
    /// paths clear it before they re-translate anything.
    /// </summary>
    private static readonly Dictionary<string, string> TranslationCache = new(StringComparer.Ordinal);
    /// <summary>
    /// Settings file in an app-specific folder under the user's local application data.
    /// </summary>
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Schleifchenturnier",
        "settings.json");
    private static bool _initialized;
    /// <summary>
    /// Set while this class is writing translated values. It stops Loaded handlers and text-change
    /// observers from starting a nested pass in response to those writes.
    /// </summary>
    private static bool _isApplying;

    /// <summary>
    /// The first entry, German, is the source language and the fallback when no other language
    /// matches.
    /// </summary>
    public static IReadOnlyList<LanguageInfo> SupportedLanguages { get; } =
    [
        new("de-DE", "Deutsch"),
        new("en-US", "English"),
        new("es-ES", "Español"),
        new("fr-FR", "Français"),
        new("pt-BR", "Português"),
        new("zh-Hans", "简体中文"),
        new("hi-IN", "हिन्दी"),
        new("ar-SA", "العربية", IsRightToLeft: true),
        new("bn-BD", "বাংলা"),
        new("ru-RU", "Русский")
    ];

    /// <summary>
    /// Starts as German, so an Initialize that resolves to German reports no change and does no
    /// bulk pass.
    /// </summary>
    public static LanguageInfo CurrentLanguage { get; private set; } = SupportedLanguages[0];

    public static event EventHandler? LanguageChanged;

    /// <summary>
    /// Only the first call has any effect. persist is false so that startup never rewrites the
    /// settings file. With no stored setting, the OS UI culture is resolved through
    /// ResolveLanguage.
    /// </summary>
    public static void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        RegisterAutomaticLocalization();
        SetLanguage(LoadConfiguredLanguage() ?? CultureInfo.CurrentUICulture.Name, false);
    }

    /// <summary>
    /// Returns false only when no language resolves. When the language is unchanged, the cultures
    /// are still set but nothing is re-applied and LanguageChanged is not raised.
    /// </summary>
    public static bool SetLanguage(string cultureName, bool persist = true)
    {
        if (!PrepareLanguageChange(cultureName, persist, out var languageChanged))
        {
            return false;
        }

        if (!languageChanged)
        {
            return true;
        }

        // Cleared before re-applying because cached strings belong to the previous language.
        TranslationCache.Clear();
        ApplyToOpenWindows();
        LanguageChanged?.Invoke(null, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Does the same work as SetLanguage, but re-translates in batches and yields between them, so
    /// the UI stays responsive and progress can be drawn. Progress is reported as a percentage from
    /// 0 to 100.
    /// </summary>
    public static async Task<bool> SetLanguageAsync(string cultureName, IProgress<double>? progress = null, bool persist = true)
    {
        if (!PrepareLanguageChange(cultureName, persist, out var languageChanged))
        {
            return false;
        }

        if (!languageChanged)
        {
            progress?.Report(100);
            return true;
        }

        TranslationCache.Clear();
        ApplyWindowLanguageSettings();
        // Takes a snapshot of the tracked elements. Elements that load during the yields are not
        // in it, but their own Loaded handlers translate them.
        var objects = GetTrackedObjects();
        // The Math.Max guard avoids dividing by zero when nothing is tracked.
        var total = Math.Max(objects.Count, 1);
        progress?.Report(0);

        // With 200 tracked objects, progress is reported as 40, 80 and 100 after the three
        // batches, and then 100 again at the end.
        const int chunkSize = 80;
        for (var start = 0; start < objects.Count; start += chunkSize)
        {
            var end = Math.Min(start + chunkSize, objects.Count);
            // The guard is held only within a batch, so Loaded and text-change handlers can run
            // during the yields.
            _isApplying = true;
            try
            {
                for (var index = start; index < end; index++)
                {
                    ApplyObject(objects[index]);
                }
            }
            finally
            {
                _isApplying = false;
            }

            progress?.Report(end * 100.0 / total);
            // Background priority lets pending input and rendering run before the next batch.
            await Dispatcher.Yield(DispatcherPriority.Background);
        }

        progress?.Report(100);
        LanguageChanged?.Invoke(null, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Returns null as an empty string. German text, and text that neither the catalog nor any
    /// template matches, comes back unchanged.
    /// </summary>
    public static string Translate(string? source)
    {
        if (string.IsNullOrEmpty(source) || CurrentLanguage.CultureName.Equals("de-DE", StringComparison.OrdinalIgnoreCase))
        {
            return source ?? string.Empty;
        }

        if (TranslationCache.TryGetValue(source, out var cached))
        {
            return cached;
        }

        // Surrounding whitespace is cut off for the lookup and added back afterwards. For example,
        // "  X\n" is looked up as "X", and if the catalog maps X to Y, the result is "  Y\n".
        var prefix = source[..(source.Length - source.TrimStart().Length)];
        var suffix = source[source.TrimEnd().Length..];
        var trimmed = source.Trim();
        string result;
        if (LocalizationCatalog.TryGet(trimmed, CurrentLanguage.CultureName, out var direct))
        {
            result = prefix + direct + suffix;
        }
        else if (TryTranslateTemplate(trimmed, out var templated))
        {
            result = prefix + templated + suffix;
        }
        else
        {
            result = source;
        }

        // Misses are cached as well, so unmatched text skips the regex scan the next time.
        TranslationCache[source] = result;
        return result;
    }

    /// <summary>
    /// The format string is translated first and then filled in with the current culture. The
    /// arguments themselves are not translated.
    /// </summary>
    public static string Format(string source, params object?[] arguments) =>
        string.Format(CultureInfo.CurrentCulture, Translate(source), arguments);

    /// <summary>
    /// Translates root and everything reachable below it. A call made while another pass is running
    /// returns without doing anything.
    /// </summary>
    public static void Apply(DependencyObject root)
    {
        if (_isApplying)
        {
            return;
        }

        _isApplying = true;
        try
        {
            // Compares by reference, so a node reached through both the logical and the visual
            // tree is processed once.
            var visited = new HashSet<DependencyObject>(ReferenceEqualityComparer.Instance);
            ApplyRecursive(root, visited);
        }
        finally
        {
            _isApplying = false;
        }
    }

    private static void RegisterAutomaticLocalization()
    {
        // The final argument is true, so handlers also run for Loaded events that are already
        // marked handled. Content elements such as Run raise their own Loaded event, which is why
        // both base types are registered.
        EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent, new RoutedEventHandler(Element_Loaded), true);
        EventManager.RegisterClassHandler(typeof(FrameworkContentElement), FrameworkContentElement.LoadedEvent, new RoutedEventHandler(Element_Loaded), true);
    }

    private static void Element_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DependencyObject obj)
        {
            return;
        }

        // A window gets a full tree walk. Other elements raise their own Loaded events, so
        // translating each one alone is enough.
        if (obj is Window)
        {
            Apply(obj);
        }
        else
        {
            ApplySingle(obj);
        }
    }

    private static void ApplySingle(DependencyObject value)
    {
        if (_isApplying)
        {
            return;
        }

        _isApplying = true;
        try
        {
            ApplyObject(value);
        }
        finally
        {
            _isApplying = false;
        }
    }

    /// <summary>
    /// Re-translates every live tracked element in one pass on the UI thread.
    /// </summary>
    private static void ApplyToOpenWindows()
    {
        ApplyWindowLanguageSettings();
        _isApplying = true;
        try
        {
            foreach (var value in GetTrackedObjects())
            {
                ApplyObject(value);
            }
        }
        finally
        {
            _isApplying = false;
        }
    }

    private static void ApplyWindowLanguageSettings()
    {
        if (Application.Current is null)
        {
            return;
        }

        // Copies the window collection to an array so the loop is not tied to the live collection
        // while it runs. The Language comes from CurrentCulture, which PrepareLanguageChange has
        // just set.
        foreach (var window in Application.Current.Windows.Cast<Window>().ToArray())
        {
            TrackObject(window);
            window.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            window.FlowDirection = CurrentLanguage.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }
    }

    private static void ApplyRecursive(DependencyObject current, ISet<DependencyObject> visited)
    {
        if (!visited.Add(current))
        {
            return;
        }

        ApplyObject(current);

        // Children are gathered from several sources because inlines, flow-document blocks and
        // template parts are not all reachable through one tree.
        var children = new List<DependencyObject>();
        foreach (var child in LogicalTreeHelper.GetChildren(current))
        {
            if (child is DependencyObject dependencyObject)
            {
                children.Add(dependencyObject);
            }
        }

        if (current is TextBlock textBlock)
        {
            foreach (var inline in textBlock.Inlines)
            {
                children.Add(inline);
            }
        }

        if (current is FlowDocument flowDocument)
        {
            foreach (var block in flowDocument.Blocks)
            {
                children.Add(block);
            }
        }

        var visualChildren = 0;
        try
        {
            visualChildren = VisualTreeHelper.GetChildrenCount(current);
        }
        catch (InvalidOperationException)
        {
            // Falls und Flow-Dokumente sind im Logical-Tree erreichbar, aber nicht als Visual.
        }

        for (var index = 0; index < visualChildren; index++)
        {
            children.Add(VisualTreeHelper.GetChild(current, index));
        }

        foreach (var child in children)
        {
            ApplyRecursive(child, visited);
        }
    }

    private static void ApplyObject(DependencyObject value)
    {
        TrackObject(value);
        var originals = OriginalValues.GetOrCreateValue(value);
        if (value is Window window)
        {
            // The title is resolved like other texts: a bound title or one that code changed since
            // the first pass is translated from its current value, otherwise from the first
            // captured title.
            var isTitleBound = BindingOperations.IsDataBound(window, Window.TitleProperty);
            var title = ResolveSource(window.Title, originals.Title, isTitleBound);
            if (!isTitleBound)
            {
                originals.Title ??= title;
            }

            window.SetCurrentValue(Window.TitleProperty, Translate(title));
            window.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            window.FlowDirection = CurrentLanguage.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        // Only a TextBlock with at most one inline is given translated Text. With several inlines,
        // setting Text would replace them, so each Run is translated on its own as a child
        // instead.
        if (value is TextBlock textBlock
            && textBlock.Inlines.Count <= 1)
        {
            ApplyText(
                textBlock,
                TextBlock.TextProperty,
                textBlock.Text,
                translated => textBlock.SetCurrentValue(TextBlock.TextProperty, translated),
                originals);
            ObserveText(textBlock, TextBlock.TextProperty);
        }
        else if (value is Run run)
        {
            ApplyText(
                run,
                Run.TextProperty,
                run.Text,
                translated => run.SetCurrentValue(Run.TextProperty, translated),
                originals);
            ObserveText(run, Run.TextProperty);
        }

        // Only plain string content is translated. Content that is an element or a data object is
        // left as it is and reached through the tree walk.
        if (value is ContentControl contentControl && contentControl.Content is string content)
        {
            var isBound = BindingOperations.IsDataBound(contentControl, ContentControl.ContentProperty);
            var source = ResolveSource(content, originals.Content, isBound);
            if (!isBound)
            {
                originals.Content ??= source;
            }

            contentControl.SetCurrentValue(ContentControl.ContentProperty, Translate(source));
        }

        if (value is HeaderedContentControl headeredContentControl && headeredContentControl.Header is string header)
        {
            ApplyHeader(
                headeredContentControl,
                HeaderedContentControl.HeaderProperty,
                header,
                translated => headeredContentControl.SetCurrentValue(HeaderedContentControl.HeaderProperty, translated),
                originals);
        }

        if (value is HeaderedItemsControl headeredItemsControl && headeredItemsControl.Header is string itemsHeader)
        {
            ApplyHeader(
                headeredItemsControl,
                HeaderedItemsControl.HeaderProperty,
                itemsHeader,
                translated => headeredItemsControl.SetCurrentValue(HeaderedItemsControl.HeaderProperty, translated),
                originals);
        }

        // Column headers get no stored original. They are mapped back to their source through the
        // catalog and translated again on every pass.
        if (value is DataGrid dataGrid)
        {
            foreach (var column in dataGrid.Columns)
            {
                if (column.Header is string columnHeader)
                {
                    column.Header = TranslateFromAny(columnHeader);
                }
            }
        }

        // A ToolTip that is a string is translated. A ToolTip object is not.
        if (ToolTipService.GetToolTip(value) is string toolTip)
        {
            var isBound = BindingOperations.IsDataBound(value, ToolTipService.ToolTipProperty);
            var source = ResolveSource(toolTip, originals.ToolTip, isBound);
            if (!isBound)
            {
                originals.ToolTip ??= source;
            }

            value.SetCurrentValue(ToolTipService.ToolTipProperty, Translate(source));
        }
    }

    /// <summary>
    /// Holds at most one original text per kind. TextBlock and Run share the Text slot but are
    /// handled exclusively, and HeaderedContentControl's Content and Header use separate slots.
    /// </summary>
    private sealed class LocalizedValues
    {
        public string? Title { get; set; }
        public string? Text { get; set; }
        public string? Content { get; set; }
        public string? Header { get; set; }
        public string? ToolTip { get; set; }
        public bool IsTextObserved { get; set; }
    }

    private sealed class RegistrationMarker;

    /// <summary>
    /// The bound value is never stored as the original, because the binding can change it at any
    /// time. It is resolved again on each pass.
    /// </summary>
    private static void ApplyText(DependencyObject owner, DependencyProperty property, string current, Action<string> setter, LocalizedValues originals)
    {
        var isBound = BindingOperations.IsDataBound(owner, property);
        var source = ResolveSource(current, originals.Text, isBound);
        if (!isBound)
        {
            originals.Text ??= source;
        }

        setter(Translate(source));
    }

    private static void ApplyHeader(DependencyObject owner, DependencyProperty property, string current, Action<string> setter, LocalizedValues originals)
    {
        var isBound = BindingOperations.IsDataBound(owner, property);
        var source = ResolveSource(current, originals.Header, isBound);
        if (!isBound)
        {
            originals.Header ??= source;
        }

        setter(Translate(source));
    }

    /// <summary>
    /// Example: the original is German A, English B is shown, and the user switches to French C.
    /// Then current is B and the baseline is C, neither matches, so SourceText("B") is used, which
    /// is A if the catalog maps B back. If code set a new text D, that is what is resolved instead.
    /// </summary>
    private static string ResolveSource(string current, string? original, bool isBound)
    {
        if (isBound || original is null)
        {
            return SourceText(current);
        }

        var translatedBaseline = Translate(original);
        // Translate here uses the new language, so a value equal to the new translation is treated
        // as untouched.
        return current == original || current == translatedBaseline ? original : SourceText(current);
    }

    /// <summary>
    /// Returns the catalog's source text for value when TryGetSource finds one, and otherwise value
    /// itself.
    /// </summary>
    private static string SourceText(string value) =>
        LocalizationCatalog.TryGetSource(value, out var source) ? source : value;

    private static string TranslateFromAny(string value) => Translate(SourceText(value));

    /// <summary>
    /// The handler is attached only once per object. When code later changes the text, the object
    /// is localized again. The _isApplying check stops this method's own SetCurrentValue calls from
    /// starting another pass. The descriptor holds the object strongly, so the handler is removed
    /// when the element unloads, for example when its window closes, and added again when it loads.
    /// </summary>
    private static void ObserveText(DependencyObject owner, DependencyProperty property)
    {
        var originals = OriginalValues.GetOrCreateValue(owner);
        // The flag is set before the descriptor check, so an owner with no descriptor is never
        // tried again.
        if (originals.IsTextObserved)
        {
            return;
        }

        originals.IsTextObserved = true;
        var descriptor = DependencyPropertyDescriptor.FromProperty(property, owner.GetType());
        if (descriptor is null)
        {
            return;
        }

        EventHandler changed = (_, _) =>
        {
            if (!_isApplying)
            {
                ApplySingle(owner);
            }
        };
        RoutedEventHandler attach = (_, _) =>
        {
            // Removing before adding keeps the handler to a single subscription, even though the
            // first Loaded follows the direct AddValueChanged below.
            descriptor.RemoveValueChanged(owner, changed);
            descriptor.AddValueChanged(owner, changed);
        };
        RoutedEventHandler detach = (_, _) => descriptor.RemoveValueChanged(owner, changed);
        descriptor.AddValueChanged(owner, changed);
        if (owner is FrameworkElement element)
        {
            element.Loaded += attach;
            element.Unloaded += detach;
        }
        else if (owner is FrameworkContentElement contentElement)
        {
            contentElement.Loaded += attach;
            contentElement.Unloaded += detach;
        }
    }

    /// <summary>
    /// Uses the first matching pattern, which is the longest one. It gives up on the remaining
    /// patterns when the current culture has no template index. Captured arguments are inserted as
    /// they are, without being translated.
    /// </summary>
    private static bool TryTranslateTemplate(string source, out string translation)
    {
        foreach (var (pattern, translationsPerLanguage) in TemplatePatterns)
        {
            var match = pattern.Match(source);
            if (!match.Success)
            {
                continue;
            }

            if (!LanguageIndexes.TryGetValue(CurrentLanguage.CultureName, out var languageIndex))
            {
                break;
            }

            // Group 0 is the whole match, so it is skipped. For a source "Runde {0} von {1}" and
            // the input "Runde 3 von 5", the arguments are "3" and "5".
            var arguments = match.Groups.Cast<Group>().Skip(1).Select(group => (object)group.Value).ToArray();
            translation = string.Format(CultureInfo.CurrentCulture, translationsPerLanguage[languageIndex], arguments);
            return true;
        }

        translation = string.Empty;
        return false;
    }

    /// <summary>
    /// Updates the current language and every culture setting, and writes the settings file when
    /// persist is true, even if the language did not change. languageChanged tells the callers
    /// whether they need to re-apply.
    /// </summary>
    private static bool PrepareLanguageChange(string cultureName, bool persist, out bool languageChanged)
    {
        var language = ResolveLanguage(cultureName);
        if (language is null)
        {
            languageChanged = false;
            return false;
        }

        languageChanged = !CurrentLanguage.CultureName.Equals(language.CultureName, StringComparison.OrdinalIgnoreCase);
        CurrentLanguage = language;
        var culture = CultureInfo.GetCultureInfo(language.CultureName);
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // The defaults apply the culture to threads created afterwards as well, not only the
        // calling thread.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        if (persist)
        {
            SaveConfiguredLanguage(language.CultureName);
        }

        return true;
    }

    /// <summary>
    /// The weak marker table gives a duplicate check without a linear scan of the weak list.
    /// </summary>
    private static void TrackObject(DependencyObject value)
    {
        lock (LocalizedObjectsLock)
        {
            if (RegisteredObjects.TryGetValue(value, out _))
            {
                return;
            }

            RegisteredObjects.Add(value, new RegistrationMarker());
            LocalizedObjects.Add(new WeakReference<DependencyObject>(value));
        }
    }

    private static List<DependencyObject> GetTrackedObjects()
    {
        var values = new List<DependencyObject>();
        lock (LocalizedObjectsLock)
        {
            // Walks backwards so that RemoveAt does not skip entries. The result is therefore in
            // reverse registration order.
            for (var index = LocalizedObjects.Count - 1; index >= 0; index--)
            {
                if (LocalizedObjects[index].TryGetTarget(out var value))
                {
                    values.Add(value);
                }
                else
                {
                    LocalizedObjects.RemoveAt(index);
                }
            }
        }

        return values;
    }

    /// <summary>
    /// Looks for an exact match first, then for the first supported language with the same language
    /// prefix, and otherwise uses German.
    /// </summary>
    private static LanguageInfo? ResolveLanguage(string cultureName)
    {
        var exact = SupportedLanguages.FirstOrDefault(language => language.CultureName.Equals(cultureName, StringComparison.OrdinalIgnoreCase));
        if (exact is not null)
        {
            return exact;
        }

        // Both '-' and '_' separate the parts. "pt-PT" becomes "pt", which matches "pt-BR", and
        // "zh" matches "zh-Hans". "it-IT", or an empty invariant name, falls through to German.
        var neutral = cultureName.Split(['-', '_'])[0];
        return SupportedLanguages.FirstOrDefault(language => language.CultureName.StartsWith(neutral + "-", StringComparison.OrdinalIgnoreCase))
            ?? SupportedLanguages.FirstOrDefault(language => language.CultureName.Equals("de-DE", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A missing, unreadable or malformed file gives null, and the caller then falls back to the UI
    /// culture.
    /// </summary>
    private static string? LoadConfiguredLanguage()
    {
        try
        {
            if (!File.Exists(SettingsPath))
            {
                return null;
            }

            // A file without a Language property keeps the class default, so German is chosen
            // rather than the UI culture.
            return JsonSerializer.Deserialize<LocalizationSettings>(File.ReadAllText(SettingsPath))?.Language;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The folder is created when it is missing. Any failure is ignored.
    /// </summary>
    private static void SaveConfiguredLanguage(string language)
    {
        try
        {
            var directory = Path.GetDirectoryName(SettingsPath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(new LocalizationSettings { Language = language }, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch
        {
            // Die Sprache bleibt auch ohne Einstellungsdatei für diese Sitzung erhalten.
        }
    }

    private sealed class LocalizationSettings
    {
        /// <summary>
        /// Used when the JSON holds no Language value.
        /// </summary>
        public string Language { get; set; } = "de-DE";
    }
}
