/*
 * Runs the secret manager end to end against a file certificate store in a temporary directory.
 * xUnit builds a new instance for each test, so each test gets its own directory and service
 * provider, and Dispose removes both. The constructor sets up in-memory settings, and each helper
 * resolves its service from a new scope. Tests change `_config` and call Reload between calls, so
 * each later call sees the new settings.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Exceptions;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SecretManagement.Services;

namespace Gallerel.Tests.SecretManagement;

public sealed class SecretManagerTests : IDisposable
{
    /// <summary>
    /// Kept as a constant because the rotation test rewrites this value to get a longer-lived
    /// certificate.
    /// </summary>
    private const string ValidityKey = "SecretManagement:CertificateProvider:FileCertificateStore:CertificateValidityDays";
    /// <summary>
    /// The "N" format gives the Guid without dashes, so parallel test instances never share a
    /// directory.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "t038-" + Guid.NewGuid().ToString("N"));
    private readonly IConfigurationRoot _config;
    private readonly ServiceProvider _services;

    public SecretManagerTests()
    {
        // AutoGenerateCertificate is true, so the first CreateCertificateIfNeeded writes a
        // certificate that is valid for 10 days.
        _config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SecretManagement:AutoGenerateCertificate"] = "true",
            ["SecretManagement:DefaultCertificateStoreId"] = "FileCertificateStore",
            ["SecretManagement:CertificateProvider:FileCertificateStore:DirectoryPath"] = _dir,
            [ValidityKey] = "10",
        }).Build();
        _services = new ServiceCollection().AddLogging().AddSecretManagement(_config.GetSection("SecretManagement")).BuildServiceProvider();
    }

    public void Dispose()
    {
        _services.Dispose();
        // Guarded by Exists because Decrypt_CertificateGone_ThrowsDecryptionFailed deletes the
        // directory itself.
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The scope is disposed only after `work` has been awaited, so scoped services stay alive for
    /// the whole async call.
    /// </summary>
    private async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> work)
    {
        using var scope = _services.CreateScope();
        return await work(scope.ServiceProvider);
    }

    /// <summary>
    /// Returns a dummy true only so the call fits InScope's `Task&lt;T&gt;` shape.
    /// </summary>
    private Task<bool> CreateCertificateIfNeeded() => InScope(async sp =>
    {
        await sp.GetRequiredService<AutomaticCertificateCreationService>().CreateCertificateIfNeededAsync();
        return true;
    });

    private Task<string> Encrypt(string value) => InScope(sp => sp.GetRequiredService<SecretManager>().EncryptAsync(value));

    private Task<string> Decrypt(string value) => InScope(sp => sp.GetRequiredService<SecretManager>().DecryptAsync(value));

    [Fact]
    public async Task Secret_IsEncryptedDecryptedAndRotatedToNewCertificate()
    {
        await CreateCertificateIfNeeded();
        var first = Assert.Single(Directory.GetFiles(_dir, "*.pfx"));
        // The thumbprint is the text after the last '-' in the file name.
        var firstThumbprint = Path.GetFileNameWithoutExtension(first).Split('-').Last();

        var encrypted = await Encrypt("Server=db;Password=s3cret");
        // The protected form is the marker, then the store id, the thumbprint and the algorithm
        // name, each followed by a dot.
        Assert.StartsWith($"PROTECTED_1.FileCertificateStore.{firstThumbprint}.AES256-RSA-OAEP.", encrypted);
        Assert.Equal("Server=db;Password=s3cret", await Decrypt(encrypted));

        // 10 days left is under the 30-day threshold: the next run creates a longer-lived certificate.
        _config[ValidityKey] = "365";
        _config.Reload();
        await CreateCertificateIfNeeded();
        // Two files means the first certificate stays on disk next to the new one.
        Assert.Equal(2, Directory.GetFiles(_dir, "*.pfx").Length);

        // An already protected value goes back in. The result carries no old thumbprint and still
        // decrypts to the plain text, so it is re-protected under the new certificate, not wrapped
        // twice.
        var rotated = await Encrypt(encrypted);
        Assert.DoesNotContain(firstThumbprint, rotated);
        Assert.Equal("Server=db;Password=s3cret", await Decrypt(rotated));
        // A value without the protected prefix comes back unchanged.
        Assert.Equal("plain", await Decrypt("plain"));
    }

    [Fact]
    public async Task NoCertificate_AutoGenerateOff_Throws()
    {
        _config["SecretManagement:AutoGenerateCertificate"] = "false";
        _config.Reload();

        // The method group converts to `Func<Task<bool>>`. With an empty directory and
        // auto-generation off, nothing creates a certificate.
        await Assert.ThrowsAsync<NoCertificateFoundException>(CreateCertificateIfNeeded);
        await Assert.ThrowsAsync<NoCertificateFoundException>(() => Encrypt("secret"));
    }

    [Fact]
    public async Task Decrypt_CertificateGone_ThrowsDecryptionFailed()
    {
        await CreateCertificateIfNeeded();
        var encrypted = await Encrypt("secret");
        Directory.Delete(_dir, true);

        var ex = await Assert.ThrowsAsync<DecryptionFailedException>(() => Decrypt(encrypted));
        // The decryption failure wraps an ArgumentException raised once the certificate file is
        // gone.
        Assert.IsType<ArgumentException>(ex.InnerException);
    }
}
