/*
 * Plugs Zstandard into ASP.NET Core response compression under the "zstd" encoding with flush
 * support. The level is read once from options in the constructor and mapped to a zstd level for
 * each new stream.
 */
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.Options;
using System.IO.Compression;
using ZstdSharp;

namespace Jalnovik.AspNetCore.Compression;

public class ZStandardCompressionProvider : ICompressionProvider
{
    private readonly ZStandardCompressionProviderOptions options;

    public ZStandardCompressionProvider(IOptions<ZStandardCompressionProviderOptions> options)
    {
        ArgumentNullException.ThrowIfNull(options, nameof(options));

        this.options = options.Value;
    }

    public string EncodingName => "zstd";

    public bool SupportsFlush => true;

    public Stream CreateStream(Stream outputStream)
    {
        // The framework level maps to a zstd level: Fastest gives 1, SmallestSize gives the
        // library maximum, and Optimal or any other value gives the library default.
        int quality = options.Level switch
        {
            CompressionLevel.Fastest => 1,
            CompressionLevel.Optimal => Compressor.DefaultCompressionLevel,
            CompressionLevel.SmallestSize => Compressor.MaxCompressionLevel,
            _ => Compressor.DefaultCompressionLevel,
        };

        // With leaveOpen set, disposing the compression stream leaves the caller's output stream
        // open.
        return new CompressionStream(outputStream, quality, 0, leaveOpen: true);
    }
}

public record ZStandardCompressionProviderOptions
{
    public CompressionLevel Level { get; set; } = CompressionLevel.Fastest;
}
