/*
 * Declares four result values; an unset value defaults to Success, zero.
 */
namespace PrimeWrapper{

 
public enum ControlResult
{
    Success,
    Error,
    InvalidParameter,
    NotImplemented
}
}
