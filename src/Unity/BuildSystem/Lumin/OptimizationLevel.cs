/*
 * How far the native Lumin build optimizes the generated code.
 */
namespace Unity.BuildSystem.Lumin
{
public enum OptimizationLevel
{
    None,
    Size,
    Speed,
}
}
