/*
 * Stand-in for the game engine's UnityEngine types that the mod calls; not the engine itself.
 */
namespace UnityEngine;

public static class Mathf
{
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
}

public record struct Rect(float x, float y, float width, float height);
