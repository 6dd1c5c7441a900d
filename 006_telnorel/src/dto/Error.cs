/*
 * One entry of the pump's STW error list (StwErrors.Errors); no field of it is read here.
 */
namespace telnorel.dto;

public class Error
{
}
