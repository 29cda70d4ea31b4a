using Microsoft.Extensions.Options;
using System.ComponentModel.DataAnnotations;
namespace Jalnovik.AspNetCore {
    [OptionsValidator]
    internal sealed partial class JalnovikForwardedHeadersOptionsValidator : IValidateOptions<JalnovikForwardedHeadersOptions> {}
}
