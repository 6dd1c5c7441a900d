/*
 * Serves current sensor readings for one unit chosen by the request, in full form or in a short
 * form with only sample ids and values. BuildReadings fills the time, unit name, id and samples. A
 * null result means the unit number was out of range, and both endpoints turn it into a 400
 * response. The device list is indexed with regular pumps first and boost pumps after them.
 */
using Microsoft.AspNetCore.Http;
using PumpControl.Api.Helpers;
using PumpControl.Models;
using PumpControl.Models.ApiService;
using PumpControl.Models.ApiService.Enums;

namespace PumpControl.Api;

public class ApiRequestHandler : IApiRequestHandler
{
    private readonly MultiPumpControl _multiPumpControl;

    public ApiRequestHandler(MultiPumpControl multiPumpControl)
    {
        _multiPumpControl = multiPumpControl;
    }

    public IResult GetReadingsShort(ReadingsRequest request)
    {
        var result = BuildReadings(request);
        if (result is null)
            return Results.BadRequest(ApiResponse.Message.Request.Invalid);
        // The short form copies the header fields and reduces each sample to its Id and Value.
        var readingsShort = new ReadingsShort
        {
            UnitName = result.UnitName,
            UnitUId = result.UnitUId,
            Time = result.Time,
            Unit = result.Unit,
            UnitNr = result.UnitNr,
            Samples = result.Samples.Select(s => new SampleShort { Id = s.Id, Value = s.Value }).ToList()
        };
        return Results.Ok(readingsShort);
    }
    public IResult GetReadings(ReadingsRequest request)
    {
        var result = BuildReadings(request);
        if (result is null)
            return Results.BadRequest(ApiResponse.Message.Request.Invalid);
        else
            return Results.Ok(result);
    }
    public Readings BuildReadings(ReadingsRequest request)
    {
        // The time is local server time at the moment the request is handled. UnitNr is set only
        // for pumps and boost pumps.
        var result = new Readings
        {
            Time = DateTime.Now,
            Unit = request.Unit
        };
        switch (request.Unit)
        {
            case DASUnit.Combined:
                result.UnitName             = ApiResponse.Message.Unit.Name.Combined;
                result.UnitUId              = ApiResponse.Message.Unit.UId.Unknown;
                result.Samples              = Helper.DasChannelsToApiSamples(_multiPumpControl.DasChannels);
                break;
            case DASUnit.Pump:
                // Pump numbers are 1-based and count only the non-boost pumps, so number n reads
                // device n-1.
                if (request.UnitNr <= 0 ||
                    request.UnitNr > MultiPumpSettings.NUMBER_OF_PUMPS - MultiPumpSettings.NUMBER_OF_BOOSTPUMPS)
                    return null;
                var pump        = _multiPumpControl.Devices[request.UnitNr - 1];
                result.UnitName = pump.DeviceData.UnitNameOrDefault;
                result.UnitUId  = pump.DeviceData.UnitUID;
                result.UnitNr   = request.UnitNr;
                result.Samples  = Helper.DasChannelsToApiSamples(pump.DasChannels);
                break;
            case DASUnit.BoostPump:
                if (request.UnitNr <= 0 || request.UnitNr > MultiPumpSettings.NUMBER_OF_BOOSTPUMPS)
                    return null;
                // Boost pumps sit after the regular pumps. With, say, 10 pumps of which 2 are
                // boost pumps, boost pump 1 maps to index 8.
                var boostPump   = _multiPumpControl.Devices[MultiPumpSettings.NUMBER_OF_PUMPS - MultiPumpSettings.NUMBER_OF_BOOSTPUMPS + request.UnitNr - 1];
                result.UnitName = boostPump.DeviceData.UnitNameOrDefault;
                result.UnitUId  = boostPump.DeviceData.UnitUID;
                result.UnitNr   = request.UnitNr;
                result.Samples  = Helper.DasChannelsToApiSamples(boostPump.DasChannels);
                break;
            case DASUnit.Opta:
                result.UnitName = ApiResponse.Message.Unit.Name.Opta;
                result.UnitUId  = ApiResponse.Message.Unit.UId.Unknown;
                result.Samples  = Helper.DasChannelsToApiSamples(_multiPumpControl.OptaSystem.DasChannels);
                break;
            case DASUnit.MissileValveControl:
                result.UnitName = ApiResponse.Message.Unit.Name.MissileValve;
                result.UnitUId  = ApiResponse.Message.Unit.UId.Unknown;
                result.Samples  = Helper.DasChannelsToApiSamples(_multiPumpControl.MultiMissileValveControl.DasChannels);
                break;
            case DASUnit.AcidPump:
                result.UnitName = ApiResponse.Message.Unit.Name.AcidPump;
                result.UnitUId  = ApiResponse.Message.Unit.UId.Unknown;
                // Takes the acid skid channels of the first valve control that has an acid valve
                // installed. If none has one, Samples is not assigned here.
                for (int i = 0; i < _multiPumpControl.MultiMissileValveControl.MissileValveControls.Length; i++)
                {
                    MissileValveControl missileValveControl = _multiPumpControl.MultiMissileValveControl.MissileValveControls[i];
                    if (missileValveControl.Data.AcidValveIsInstalled)
                    {
                        result.Samples  = Helper.DasChannelsToApiSamples(missileValveControl.AcidSkidDasChannels);
                        break; 
                    }
                }
                break;
            default:
                // Any other unit gives an empty sample list rather than an error response.
                result.Samples = new List<Sample>();
                break;
        }
        return result;
    }
}
