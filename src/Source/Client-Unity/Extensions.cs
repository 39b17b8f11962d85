/*
 * Extension helpers for the Unity client: posing an Animation at one moment of a clip, picking
 * random points in a Rect (optionally outside a sub-rectangle), and turning a network client's or
 * host's error state into display text through Services.TextFetcher. The methods share no state.
 * The random-point pair draws from UnityEngine.Random unless a System.Random is passed, so passing
 * a seeded generator makes the results repeatable.
 */
using System;
using MagickaServerUtil;
using MagickaServer.Client.Interfaces;
using UnityEngine;

public static class Extensions
{
    public static void SampleAnimation(this Animation animation, AnimationClip clip, float time)
    {
        // The clip must already be on this Animation under clip.name, because the state is looked
        // up by that name and not by the clip object.
        AnimationState anim = animation[clip.name];
        anim.time = time;
        // The state is enabled at full weight only for the Sample call and disabled right after
        // it, so the model is posed once at the given time and the clip does not go on playing.
        anim.enabled = true;
        anim.weight = 1.0f;
        animation.Sample();
        anim.enabled = false;
    }

    public static void SampleAnimationNormalized(this Animation animation, AnimationClip clip, float normalizedTime)
    {
        AnimationState anim = animation[clip.name];
        // Same steps as SampleAnimation, but the time is a fraction of the clip length; 0.5 poses
        // the midpoint.
        anim.normalizedTime = normalizedTime;
        anim.enabled = true;
        anim.weight = 1.0f;
        animation.Sample();
        anim.enabled = false;
    }

    public static Vector2 GetRandomPoint(this Rect rect, System.Random generator=null)
    {
        float xRand, yRand;

        if (generator == null)
        {
            xRand = UnityEngine.Random.Range(0.0f, 1.0f);
            yRand = UnityEngine.Random.Range(0.0f, 1.0f);
        }
        else
        {
            xRand = (float)generator.NextDouble();
            yRand = (float)generator.NextDouble();
        }
        
        // Each factor lies in [0,1]. A rect at (2,3) sized 10x4 with draws 0.5 and 0.25 gives
        // (2+5, 3+1) = (7,4).
        return new Vector2(rect.x + rect.width * xRand, rect.y + rect.height * yRand);
    }

    public static Vector2 GetRandomPoint(this Rect rect, Rect ignoreArea, System.Random generator=null)
    {
        // ignoreArea is replaced by BaseUtility.Clamp(ignoreArea, rect) before any fractions are
        // taken from it.
        ignoreArea = BaseUtility.Clamp(ignoreArea, rect);

        float xRand, yRand;

        if (generator == null)
        {
            xRand = UnityEngine.Random.Range(0.0f, 1.0f);
            yRand = UnityEngine.Random.Range(0.0f, 1.0f);
        }
        else
        {
            xRand = (float)generator.NextDouble();
            yRand = (float)generator.NextDouble();
        }

        // These are the band's edges as fractions of rect along each axis. For rect x 0..10 and
        // ignoreArea x 4..6, xMinT is 0.4 and xMaxT is 0.6.
        float xMinT = (ignoreArea.xMin - rect.xMin) / rect.width;
        float xMaxT = (ignoreArea.xMax - rect.xMin) / rect.width;
        float yMinT = (ignoreArea.yMin - rect.yMin) / rect.height;
        float yMaxT = (ignoreArea.yMax - rect.yMin) / rect.height;

        // if the width or height of the spawning area is 0 we must check for this here, because it messes up the calculations further down
        if (rect.width == 0)
        {
            xMinT = 0;
            xMaxT = 1;
        }
        if (rect.height == 0)
        {
            yMinT = 0;
            yMaxT = 1;
        }

        // traversesY means the y draw falls inside the ignored band's vertical range, so x has to
        // be moved off the band; traversesX is the mirror case for y.
        bool traversesY = yRand >= yMinT && yRand <= yMaxT;
        bool traversesX = xRand >= xMinT && xRand <= xMaxT;

        float x, y;

        if (traversesY)
        {
            // spawning rect can only be spawned on the right
            float area = rect.width - ignoreArea.width;

            if (area <= 0)
            {
                // The band covers the whole width, so x falls to rect's left edge.
                x = 0;
            }
            else
            {
                // The free width is split at the band. Draws up to areaRight map into the left
                // strip [0, ignore.xMin - rect.xMin], and larger draws are shifted by the band
                // width into the right strip. For rect 0..10 and band 4..6, area is 8 and
                // areaRight is 0.5; xRand 0.3 gives 2.4, and xRand 0.7 gives 2 + 5.6 = 7.6.
                float areaRight = (ignoreArea.xMin - rect.xMin) / area;

                if (xRand <= areaRight)
                {
                    x = area * xRand;
                }
                else
                {
                    x = ignoreArea.width + area * xRand;
                }
            }
        }
        else
        {
            // spawning rect can spawn anywhere
            x = rect.width * xRand;
        }

        if (traversesX)
        {
            float area = rect.height - ignoreArea.height;

            if (area <= 0)
            {
                y = 0;
            }
            else
            {
                // Same split as for x, applied vertically: the point lands below the band or is
                // shifted past its height.
                float areaBelow = (ignoreArea.yMin - rect.yMin) / area;

                if (yRand <= areaBelow)
                {
                    y = area * yRand;
                }
                else
                {
                    y = ignoreArea.height + area * yRand;
                }
            }
            

        }
        else
        {
            y = rect.height * yRand;
        }

        return new Vector2(rect.x + x, rect.y + y);
    }

    public static string GetErrorMessage(this IClient client)
    {
        string errorText;

        // The text key is "Network_Error_" plus the enum name. An exception passes its text as the
        // argument, and any other error passes its numeric code.
        if (client.Error == Error.Exception)
        {
            errorText = Services.TextFetcher.Fetch("Network_Error_" + client.Error, client.ThrownException.ToString());
        }
        else
        {
            errorText = Services.TextFetcher.Fetch("Network_Error_" + client.Error, (int)client.Error);
        }

        return errorText;
    }

    public static string GetErrorMessage(this IHost host)
    {
        string errorText;

        // Same lookup as the IClient overload, reading the host's error state.
        if (host.Error == Error.Exception)
        {
            errorText = Services.TextFetcher.Fetch("Network_Error_" + host.Error, host.ThrownException.ToString());
        }
        else
        {
            errorText = Services.TextFetcher.Fetch("Network_Error_" + host.Error, (int)host.Error);
        }
        
        return errorText;
    }
}
