/*
 * Top-level settings: one MelvariaPumpSettings entry per pump, empty by default, and the ports of the
 * listener (pumps push to it) and of the pumps' HTTP API.
 */
namespace telnorel.dto;

public class MelvariaSettings
{
    public List<MelvariaPumpSettings> Pumps { get; set; } = [];

    public int ListenPort { get; set; } = 8080;

    public int PumpPort { get; set; } = 3000;
}
