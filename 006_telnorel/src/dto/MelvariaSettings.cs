/*
 * Top-level settings: one MelvariaPumpSettings entry per pump, empty by default.
 */
namespace telnorel.dto;

public class MelvariaSettings
{
    public List<MelvariaPumpSettings> Pumps { get; set; } = [];
}
