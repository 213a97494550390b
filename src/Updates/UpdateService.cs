/*
 * Reads a JSON update manifest from a feed address and downloads the file it offers.
 * CheckForUpdateAsync compares the manifest version with the running assembly version, both cut to
 * three parts, and returns an UpdateRelease only when the manifest is newer. The release's
 * download address is resolved against the feed address. DownloadAndPrepareAsync takes that
 * release, streams the file into a fresh temporary folder while reporting percent, and returns a
 * PreparedUpdate only when the file's SHA-256 matches the manifest; UpdateInstaller then starts
 * that file. Both calls share one static HttpClient.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Schleifchenturnier.Wpf.Updates;

/// <summary>
/// A release offered by the update feed.
/// </summary>
public sealed record UpdateRelease(string VersionText, string ReleaseNotes, Uri DownloadUri, string Sha256);

/// <summary>
/// A downloaded update file whose SHA-256 matched the manifest.
/// </summary>
public sealed record PreparedUpdate(string FilePath);

/// <summary>
/// Reads the update manifest and downloads the offered file.
/// </summary>
public static class UpdateService
{
    private const string DefaultFeedUrl = "https://updates.schleifchenturnier.example/update.json";

    /// <summary>
    /// Each request made through this shared client has a 60-second timeout.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(60)
    };

    /// <summary>
    /// The environment variable SCHLEIFCHENTURNIER_UPDATE_URL overrides the built-in feed address.
    /// </summary>
    private static Uri FeedUri => new(
        Environment.GetEnvironmentVariable("SCHLEIFCHENTURNIER_UPDATE_URL") is { Length: > 0 } url
            ? url
            : DefaultFeedUrl,
        UriKind.Absolute);

    /// <summary>
    /// An assembly without a version counts as 0.0.0. Normalizing keeps the comparison with
    /// manifest versions to major.minor.build.
    /// </summary>
    private static Version CurrentVersion =>
        Normalize(Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0));

    /// <summary>
    /// ToString(3) needs a build part, which Normalize always sets, so this cannot throw for a
    /// two-part version.
    /// </summary>
    public static string CurrentVersionText => CurrentVersion.ToString(3);

    /// <summary>
    /// Returns the release of the manifest when its version is newer than the running one, else
    /// null.
    /// </summary>
    public static async Task<UpdateRelease?> CheckForUpdateAsync()
    {
        // The address is read once so that a relative download URL below resolves against the same
        // feed that was fetched, even if the environment variable changes in between.
        Uri feedUri = FeedUri;
        string json = await HttpClient.GetStringAsync(feedUri);
        // Deserialize yields null for a JSON null literal, which is turned into an exception here.
        // Text that is not valid JSON throws a JsonException instead.
        UpdateManifest manifest = JsonSerializer.Deserialize<UpdateManifest>(json)
            ?? throw new InvalidDataException("Die Update-Beschreibung ist leer.");

        // Version, download URL and checksum are required; release notes may be missing and become
        // empty. Version.TryParse needs at least two parts, for example "1.5".
        if (!Version.TryParse(manifest.Version, out Version? version)
            || string.IsNullOrWhiteSpace(manifest.DownloadUrl)
            || string.IsNullOrWhiteSpace(manifest.Sha256))
        {
            throw new InvalidDataException("Die Update-Beschreibung ist unvollständig.");
        }

        if (Normalize(version) <= CurrentVersion)
        {
            return null;
        }

        // An absolute download URL is kept as is. A relative one resolves against the feed: feed
        // .../update.json with "files/Setup.exe" gives .../files/Setup.exe. The checksum is passed
        // untrimmed and is trimmed only when compared.
        return new UpdateRelease(
            Normalize(version).ToString(3),
            manifest.ReleaseNotes ?? string.Empty,
            new Uri(feedUri, manifest.DownloadUrl),
            manifest.Sha256);
    }

    /// <summary>
    /// Downloads the release into a new temporary folder, reporting percent, and checks its
    /// SHA-256. A file that does not match is deleted and an exception is thrown.
    /// </summary>
    public static async Task<PreparedUpdate> DownloadAndPrepareAsync(UpdateRelease release, IProgress<int> progress)
    {
        // A new GUID-named folder per call keeps parallel or repeated downloads from sharing a
        // file.
        string folder = Path.Combine(Path.GetTempPath(), "Schleifchenturnier-Update-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // LocalPath is unescaped, so "%20" becomes a space. A URI path ending in "/" has no file
        // name and falls back to Update.exe.
        string fileName = Path.GetFileName(release.DownloadUri.LocalPath);
        string filePath = Path.Combine(folder, string.IsNullOrWhiteSpace(fileName) ? "Update.exe" : fileName);

        using (HttpResponseMessage response = await HttpClient.GetAsync(release.DownloadUri, HttpCompletionOption.ResponseHeadersRead))
        {
            // A non-success status throws here, before the target file is created; the folder
            // already exists.
            response.EnsureSuccessStatusCode();
            // The length is null when the server sends no Content-Length. Percent then stays 0 and
            // is reported once.
            long? length = response.Content.Headers.ContentLength;

            await using Stream source = await response.Content.ReadAsStreamAsync();
            await using FileStream target = File.Create(filePath);
            byte[] buffer = new byte[81920];
            long received = 0;
            int lastPercent = -1;
            int read;

            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                received += read;

                // The product is computed in long, so large files do not overflow. Example: length
                // 300000 and received 81920 give 8192000 / 300000 = 27. Reporting only on change
                // yields at most 101 non-decreasing values.
                int percent = length > 0 ? (int)(received * 100 / length.Value) : 0;
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    progress.Report(percent);
                }
            }
        }

        string actual;
        // The target stream was disposed at the end of the using block above, so every byte is on
        // disk before the file is reopened for hashing.
        await using (FileStream file = File.OpenRead(filePath))
        {
            // ToHexString gives uppercase hex; the comparison below ignores case, so a lowercase
            // manifest checksum also matches.
            actual = Convert.ToHexString(await SHA256.HashDataAsync(file));
        }

        if (!string.Equals(actual, release.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            // The file is deleted before throwing, so no PreparedUpdate can ever point at a file
            // that did not match.
            File.Delete(filePath);
            throw new InvalidDataException(
                "Die Prüfsumme des heruntergeladenen Updates stimmt nicht. Die Datei wurde gelöscht.");
        }

        return new PreparedUpdate(filePath);
    }

    private static Version Normalize(Version version) =>
        new(version.Major, version.Minor, Math.Max(0, version.Build));

    /// <summary>
    /// Properties absent from the JSON stay null and are rejected by the checks in
    /// CheckForUpdateAsync.
    /// </summary>
    private sealed class UpdateManifest
    {
        [JsonPropertyName("version")]
        public string? Version { get; init; }

        [JsonPropertyName("releaseNotes")]
        public string? ReleaseNotes { get; init; }

        [JsonPropertyName("downloadUrl")]
        public string? DownloadUrl { get; init; }

        [JsonPropertyName("sha256")]
        public string? Sha256 { get; init; }
    }
}
