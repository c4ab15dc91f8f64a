// Stands in for RWDTools' gradient tool: gradient settings and the utility that renders them into a small texture.
using System;
using UnityEngine;

namespace RWDTools
{
    [Serializable]
    public abstract class GTGradient
    {
        public Color startColor = Color.white;
        public Color endColor = new Color(0, 0, 0, 1);
        public int size = 32;
    }

    // angle in degrees: 0 runs left to right, 90 bottom to top.
    [Serializable]
    public class GTLinearGradient : GTGradient
    {
        public float angle;
    }

    // startColor bottom left, endColor bottom right, then the two top corners.
    [Serializable]
    public class GTQuadGradient : GTGradient
    {
        public Color topLeftColor = Color.white;
        public Color topRightColor = new Color(0, 0, 0, 1);
    }

    // startColor at center, endColor from radius on (both in texture widths).
    [Serializable]
    public class GTRadialGradient : GTGradient
    {
        public Vector2 center = new Vector2(0.5f, 0.5f);
        public float radius = 0.5f;
    }

    public static class GradientToolUtility
    {
        public static Texture2D GenerateLinearGradientTexture(GTLinearGradient g)
        {
            double a = g.angle * Math.PI / 180;
            float dx = (float)Math.Cos(a), dy = (float)Math.Sin(a), extent = Math.Abs(dx) + Math.Abs(dy);
            return Render(g.size, (u, v) => Lerp(g.startColor, g.endColor, ((u - 0.5f) * dx + (v - 0.5f) * dy) / extent + 0.5f));
        }

        public static Texture2D GenerateQuadGradientTexture(GTQuadGradient g)
        {
            return Render(g.size, (u, v) => Lerp(Lerp(g.startColor, g.endColor, u), Lerp(g.topLeftColor, g.topRightColor, u), v));
        }

        public static Texture2D GenerateRadialGradientTexture(GTRadialGradient g)
        {
            return Render(g.size, (u, v) =>
            {
                float dx = u - g.center.x, dy = v - g.center.y;
                return Lerp(g.startColor, g.endColor, (float)Math.Sqrt(dx * dx + dy * dy) / g.radius);
            });
        }

        // colour(u, v) sampled at pixel centres, v = 0 at the bottom row.
        static Texture2D Render(int size, Func<float, float, Color> colour)
        {
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[y * size + x] = colour((x + 0.5f) / size, (y + 0.5f) / size);
            var texture = new Texture2D(size, size);
            texture.SetPixels(pixels);
            return texture;
        }

        static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }
}
