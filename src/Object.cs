using AllegroNET;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

public struct vector2
{
    public float x;
    public float z;
}

public class Object
{	
    public vector2 Vel = new vector2();
    public vector2 Pos = new vector2();
    public int Angle;
    public int y;
    public int MaxVelocity;
    public sbyte Value1;
    public sbyte Value2;
    public int NumFrames;
    public int Frame;
    public int Width;
    public int Height;
    public int YOffset;
    public int Index;
    public int Index2;
    public int Index1;
    private int Delay = 5;
    private int DelayCount = 0;
    public int Exists;
    public byte Type;
    public int Visible;
    public int oldy;
    public int ChangeBubble;
    public float YVelocity;
    public float ScaleX;
    public float ScaleY;
    public float dist;
    public float[] SinTable;
    public float[] CosTable;
    public Object()
    {
		Angle = 0;
		Pos.x = 0;
		Pos.z = 0;
	    y = 14;
	    Vel.x = .2f;
	    Vel.z = .2f;
	    MaxVelocity = 8;
	    Exists = 1;
        Frame = 0;
        YVelocity = 1;
        Visible = 1;
    }

    public void SetPos(float x, float z, int Y, int angle)
    {
		Pos.x = x;
		Pos.z = z;
		y = Y;
	    Angle = angle;
    }

    // Move object 
    public void Move()
    {
        if (Exists != 0 && Index == 24)
        {
            float stepX;
            float stepZ;
            stepZ = Vel.x * SinTable[Angle];
            stepX = Vel.x * CosTable[Angle];

            Pos.x += stepX;
            Pos.z += stepZ;
            // The bounds test adds the step a second time, so it reverses one step before the
            // object would leave 0..2048.
            if (Pos.x + stepX > 2048 | Pos.z + stepZ > 2048 |
                Pos.x + stepX < 0 | Pos.z + stepZ < 0)
            {
                // Only Vel.x is flipped because Vel.x alone drives both axes along Angle.
                Vel.x = -Vel.x;
            }    

            // Bubble
            DelayCount++;
            // Bobs only once every Delay+1 calls, which slows the rise and fall.
            if (DelayCount > Delay)
            {
                DelayCount = 0;
                y += (int)YVelocity;
                // Reverses the bob once y drifts more than ChangeBubble from oldy, so oldy must be
                // set to the rest height first.
                if (y < oldy - ChangeBubble | y > oldy + ChangeBubble)
                    YVelocity = -YVelocity;
            }
        }
    }

    /// <summary>
    /// Src must hold an image at each index plus Frame that is used, and for a type-0 object at
    /// Index plus each of its 36 direction frames.
    /// </summary>
    public void Draw(List<BITMAP> Src, BITMAP Dest, float CamX, float CamZ, int CamY,
        int CamAngle, int hori)
    {
        float x = Pos.z - CamZ - 1;    // -1 is to reduce a bug
        float y = Pos.x - CamX - 1;    // -1 is to reduce a bug
        // The 990 offset lines the camera's heading up with the object axes; a full turn is 3960
        // table steps, so 990 is a quarter turn.
        int cAngle = CamAngle + 990;

        if (Exists != 0 && dist < 900)
        {
            // Make sure a bad angle is not used
            if (cAngle >= 3960)
            {
                // CamAngle is assumed to be below 3960, so one subtraction is enough to bring the
                // offset angle back into table range.
                cAngle -= 3960;
            }

            // Calculate an X and Y offset from the object to the camera angle
            float zangle = (x * CosTable[cAngle]) + (y * SinTable[cAngle]);   // Rotate on the z-axis;
            float xangle = (x * SinTable[cAngle]) - (y * CosTable[cAngle]);   // Rotate on the x-axis;

            // Get our 3d screen coordinates from our rotated x and y offsets.
            float isoobjx = (Dest.w >> 1) + (618.75f / zangle) * xangle;
            // Projects height onto the screen: the object's height above the camera, scaled by 269
            // and divided by depth, is added to the horizon line, so nearer objects sit farther
            // from the horizon.
            float isoobjy = ((CamY * 269) - ((this.y - ScaleY / YOffset) * 269)) / zangle + hori;
            int objh = (int)(Height * (ScaleY / zangle));
            int objw = (int)(Width * (ScaleX / zangle));
            int objx = (int)(isoobjx - (objw >> 1));
            int objy = (int)(isoobjy - objh);

            switch (Type)
            {
                case 0:
                    int obframe, d1;
                    int objptr = objx + (objw >> 1);
                    // Shifts the picked frame by the object's horizontal screen position, half a
                    // step per pixel from 240, so objects off to one side show a turned view.
                    d1 = ((objptr - 240) >> 1) + 36;
                    // Change the frame of the object based on where the camera is
                    // looking at the object (camera angle is subtracted from the
                    // object's angle so it doesn't change frames when the camera
                    // moves.)
                    obframe = Angle - (CamAngle - d1);
                    while (obframe < 0) obframe += 3960;
                    while (obframe >= 3960) obframe -= 3960;
                    // 3960 / 110 gives 36 direction frames; for example obframe 2200 maps to frame
                    // 20.
                    obframe /= 110;
                    Allegro.stretch_blit(Src[Index + obframe], Dest, 0, 0,
                        Src[Index + obframe].w, Src[Index + obframe].h, objx, objy, objw, objh);
                    break;
                case 1: // Animated object
                    // Three detail levels by distance: Index under 300, Index1 under 600, and
                    // Index2 up to the 900 draw cutoff.
                    if (dist < 300)
                    {
                        // Close so animate
                        Allegro.stretch_blit(Src[Index + Frame], Dest, 0, 0,
                            Src[Index + Frame].w, Src[Index + Frame].h, objx, objy, objw, objh);
                    }
                    else
                    {
                        // Far away so no animation
                        if (dist < 600)
                        {
                            Allegro.stretch_blit(Src[Index1 + Frame], Dest, 0, 0,
                                Src[Index1 + Frame].w, Src[Index1 + Frame].h, objx, objy, objw, objh);
                        }
                        else
                        {
                            Allegro.stretch_blit(Src[Index2 + Frame], Dest, 0, 0,
                                Src[Index2 + Frame].w, Src[Index2 + Frame].h, objx, objy, objw, objh);
                        }
                    }
                    break;
            }
        }
    }
}
