/*
 * Declares the contract for serving readings requests, full or short, as ASP.NET Core results.
 */
using Microsoft.AspNetCore.Http;
using PumpControl.Models.ApiService;

namespace PumpControl.Api
{
    public interface IApiRequestHandler
    {
        // Get Reading operations
        IResult GetReadings(ReadingsRequest request);
        IResult GetReadingsShort(ReadingsRequest request);
    }
}
