/*
 * Runs UpdateService against an UpdateStub on loopback that serves a random 300000-byte file under
 * a unique name. StartStub writes the file, starts the stub on a system-chosen port and only then
 * points SCHLEIFCHENTURNIER_UPDATE_URL at the bound address; UpdateService reads that variable on
 * every check. NewerVersion derives a version from the running one. DisposeAsync stops the stub
 * and deletes the test folder.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Schleifchenturnier.Stubs;
using Schleifchenturnier.Wpf.Updates;

namespace Schleifchenturnier.Tests;

public sealed class UpdateTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("schleifchen-update-tests-").FullName;
    private readonly byte[] _content = RandomNumberGenerator.GetBytes(300_000);
    /// <summary>
    /// A unique name lets the mismatch test look for this file across all update folders in the
    /// temporary directory without matching others.
    /// </summary>
    private readonly string _fileName = $"Setup-{Guid.NewGuid():N}.exe";
    private WebApplication? _stub;

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (_stub != null)
        {
            await _stub.DisposeAsync();
        }

        Directory.Delete(_folder, recursive: true);
    }

    private async Task StartStub(string version)
    {
        string filePath = Path.Combine(_folder, _fileName);
        File.WriteAllBytes(filePath, _content);
        // Port 0 means the real address is only known after StartAsync, which is why the
        // environment variable is set afterwards.
        _stub = UpdateStub.Create("http://127.0.0.1:0", version, "Neue Ranglisten.", filePath);
        await _stub.StartAsync();
        Environment.SetEnvironmentVariable("SCHLEIFCHENTURNIER_UPDATE_URL", _stub.Urls.Single() + "/update.json");
    }

    /// <summary>
    /// Raises the minor part and resets the build: a running 1.4.2 gives 1.5.0.
    /// </summary>
    private static string NewerVersion()
    {
        var current = Version.Parse(UpdateService.CurrentVersionText);
        return new Version(current.Major, current.Minor + 1, 0).ToString(3);
    }

    [Fact]
    public async Task CheckForUpdate_OffersANewerVersionWithItsNotes()
    {
        await StartStub(NewerVersion());

        UpdateRelease? release = await UpdateService.CheckForUpdateAsync();

        Assert.NotNull(release);
        Assert.Equal(NewerVersion(), release.VersionText);
        Assert.Equal("Neue Ranglisten.", release.ReleaseNotes);
    }

    [Fact]
    public async Task CheckForUpdate_DoesNotOfferTheRunningVersion()
    {
        await StartStub(UpdateService.CurrentVersionText);

        // An equal version is not offered, because only a strictly newer one is.
        Assert.Null(await UpdateService.CheckForUpdateAsync());
    }

    [Fact]
    public async Task DownloadAndPrepare_ReportsProgressAndAcceptsAMatchingFile()
    {
        await StartStub(NewerVersion());
        UpdateRelease release = (await UpdateService.CheckForUpdateAsync())!;
        var progress = new RecordingProgress();

        PreparedUpdate prepared = await UpdateService.DownloadAndPrepareAsync(release, progress);

        Assert.Equal(_content, File.ReadAllBytes(prepared.FilePath));
        // The last report must be 100 and the reports must never decrease; this needs the stub to
        // send the file length.
        Assert.Equal(100, progress.Values[^1]);
        Assert.Equal(progress.Values.Order(), progress.Values);
        // UpdateService leaves the download folder in place, so the test removes it.
        Directory.Delete(Path.GetDirectoryName(prepared.FilePath)!, recursive: true);
    }

    [Fact]
    public async Task DownloadAndPrepare_RefusesAndRemovesAFileThatDoesNotMatch()
    {
        await StartStub(NewerVersion());
        UpdateRelease release = (await UpdateService.CheckForUpdateAsync())!;

        await Assert.ThrowsAsync<InvalidDataException>(() =>
            UpdateService.DownloadAndPrepareAsync(release with { Sha256 = new string('0', 64) }, new RecordingProgress()));

        Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), "Schleifchenturnier-Update-*")
            .SelectMany(folder => Directory.GetFiles(folder, _fileName)));
    }

    /// <summary>
    /// Stores each reported value synchronously, in call order, so assertions see every value right
    /// after the download returns.
    /// </summary>
    private sealed class RecordingProgress : IProgress<int>
    {
        public List<int> Values { get; } = new();

        public void Report(int value) => Values.Add(value);
    }
}
