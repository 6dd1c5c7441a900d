// The namespace that ReadingsBase.cs and SampleShort.cs import; no type of it is used.
namespace PumpControl.Models.ApiService.DTO
{
}
