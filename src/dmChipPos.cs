/*
 * Holds an integer grid position where x and z span the plane and y is a separate level, and reads
 * it from JSON as a [x,y,z] array, a [x,z] array or an object. Movement goes through the Dir enum.
 * The angle-based Step picks one of four directions, the static Step repeats the in-place instance
 * Step on a copy, and Opposite lets a negative count walk backwards. DirToAngle and whereFromMe
 * turn directions and relative positions back into angles and directions.
 */
using UnityEngine;
using System.Text;

[System.Serializable]

public struct dmChipPos : JsonTool.IJsonConvetable
{
    public static dmChipPos zero = new dmChipPos(0, 0, 0);

    /// <summary>
    /// Center means no movement: the instance Step leaves the position unchanged for it, and
    /// Opposite maps it to itself.
    /// </summary>
    public enum Dir
    {
        Center,
        Down,
        Left,
        Up,
        Right,
    };

    /// <summary>
    /// Up and Down move along z (Up is -1, Down is +1) and Left and Right move along x, the same
    /// offsets the instance Step applies for each Dir.
    /// </summary>
    public static dmChipPos Up = new dmChipPos ( 0,0, -1 );
    public static dmChipPos Down = new dmChipPos ( 0,0,  1 );
    public static dmChipPos Left = new dmChipPos( -1,0,  0);
    public static dmChipPos Right = new dmChipPos(  1,0,  0);

    public int x;
    public int y;
    public int z;
    public dmChipPos(dmChipPos chipos)
    {
        x = chipos.x;
        y = chipos.y;
        z = chipos.z;
    }
    public dmChipPos(int x , int y , int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
    public dmChipPos( int x , int z)
    {
        this.x = x;
        this.y = 0;
        this.z = z;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append('(');
        sb.Append( x );
        sb.Append( ',' );
        sb.Append( y );
        sb.Append( ',' );
        sb.Append( z );
        sb.Append( ')' );
        return sb.ToString();
    }

    /// <summary>
    /// Checks only the plane coordinates, so (0,3,0) counts as zero even though y is not 0.
    /// </summary>
    public bool isZero
    {
        get
        {
            return (x == 0 && z == 0);
        }
    }
    /// <summary>
    /// True when x and z are equal and positive, e.g. (3,y,3); y is ignored, and (0,0,0) is not
    /// square.
    /// </summary>
    public bool isSquare
    {
        get
        {
            return (x == z) && (x > 0);
        }
    }

    /// <summary>
    /// In both two-number forms, the [x,z] array and an object without a y field, y becomes 0. Each
    /// failure is logged through JsonTool.Log, and false is returned. In the array forms every
    /// entry is type-checked before any field is assigned.
    /// </summary>
    public bool Parse( JSONObject json )
    {
        if (json.IsArray)
        {
            if (json.list.Count == 3)
            {
                if( !json.list[0].IsNumber ) { return JsonTool.Log("broken format: 0/" + json.ToString(), false); }
                if( !json.list[1].IsNumber ) { return JsonTool.Log("broken format: 1/" + json.ToString(), false); }
                if( !json.list[2].IsNumber ) { return JsonTool.Log("broken format: 2/" + json.ToString(), false); }

                x = (int)json.list[0].i;
                y = (int)json.list[1].i;
                z = (int)json.list[2].i;
                return true;
            }
            else if ( json.list.Count == 2 )
            {
                if( !json.list[0].IsNumber ) { return JsonTool.Log("broken format: zero/" + json.ToString(), false); }
                if( !json.list[1].IsNumber ) { return JsonTool.Log("broken format: one /" + json.ToString(), false); }

                x = (int)json.list[0].i;
                y = 0;
                z = (int)json.list[1].i;
                return true;
            }
            return JsonTool.Log("broken format: array count unknown/" + json.ToString(), false);
        }
        else if (json.IsObject)
        {
            // Presence is checked before reading, so a missing field and a wrongly typed one log
            // different messages.
            if( !json.HasField( "x" ) ) { return JsonTool.Log("not found; x/" + json.ToString(), false); }
            if( !json.HasField( "z" ) ) { return JsonTool.Log("not found; z/" + json.ToString(), false); }
            if (!json.GetField(ref x, "x")) { return JsonTool.Log("broken format: x/" + json.ToString(), false); }
            if (!json.GetField(ref z, "z")) { return JsonTool.Log("broken format: z/" + json.ToString(), false); }

            if (json.HasField("y"))
            {
                if (!json.GetField( ref y, "y" )) { return JsonTool.Log("broken format: y/" + json.ToString(), false); }
            }
            else
            {
                y = 0;
            }
            return true;
        }

        return JsonTool.Log("dmChipPos must be array or object, but " + json.type, false);
    }

    /// <summary>
    /// Always writes the three-number array, so reading it back takes the Count == 3 branch of
    /// Parse and keeps y.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginArray();
        writer.Write( x );
        writer.Write( y );
        writer.Write( z );
        writer.EndArray();
    }

    /// <summary>
    /// Whole turns are removed until the angle is in 0..360. The direction is then picked by
    /// 90-degree sectors, with each boundary going to the lower sector: 400 becomes 40 and steps
    /// Down, 45 is Down, 135 is Left, 225 is Up, 300 is Right, and 360 is Down through the &gt; 315
    /// test.
    /// </summary>
    public static dmChipPos Step(dmChipPos pos , float angle , int step = 1)
    {
        while (angle > 360)
        {
            angle -= 360;
        }
        while (angle < 0)
        {
            angle += 360;
        }

        if (angle <= 45 || angle > 315)
        {
            return Step(pos, Dir.Down, step);
        }
        if (angle <= 135)
        {
            return Step(pos, Dir.Left, step);
        }
        if (angle <= 225)
        {
            return Step(pos, Dir.Up, step);
        }
        return Step(pos, Dir.Right, step);
    }

    /// <summary>
    /// Works on a copy, since dmChipPos is a struct, so the caller's pos is unchanged. A negative
    /// count flips both its sign and the direction: Step(p, Left, -2) walks Right twice. A count of
    /// 0 returns pos as it is.
    /// </summary>
    public static dmChipPos Step( dmChipPos pos , dmChipPos.Dir dir , int step = 1 )
    {
        if (step < 0)
        {
            step = -step;
            dir = dmChipPos.Opposite( dir );
        }

        dmChipPos ret = pos;
        for (int i = 0; i < step; ++i)
        {
            ret.Step(dir);
        }
        return ret;
    }

    public static dmChipPos Add( dmChipPos pos , int x , int z)
    {
        return new dmChipPos(  pos.x + x , pos.y , pos.z + z );
    }

    public static dmChipPos Sub( dmChipPos pos , int x , int z)
    {
        return new dmChipPos(  pos.x - x , pos.y , pos.z - z );
    }

    public static dmChipPos Sub( int x , int y , int z , dmChipPos sub)
    {
        return new dmChipPos(  x - sub.x , y , z - sub.z);
    }

    /// <summary>
    /// Returns the centre angle of each direction's sector in the angle-based Step; Center and any
    /// other value give 0, the same as Down.
    /// </summary>
    public static float DirToAngle( dmChipPos.Dir dir )
    {
        switch (dir)
        {
            case Dir.Down:  return 0.0f;
            case Dir.Left:  return 90.0f;
            case Dir.Up:    return 180.0f;
            case Dir.Right: return 270.0f;
        }
        return 0.0f;
    }

    public static dmChipPos.Dir Opposite(dmChipPos.Dir dir)
    {
        switch (dir)
        {
            case Dir.Center:return Dir.Center;
            case Dir.Down:  return Dir.Up;
            case Dir.Left:  return Dir.Right;
            case Dir.Up:    return Dir.Down;
            case Dir.Right: return Dir.Left;
        }
        return Dir.Center;
    }

    /// <summary>
    /// The larger squared difference picks the axis, and ties go to z. From (0,0,0), (2,0,-2) gives
    /// Up. Center needs y to match as well, so a point differing only in y gives Up, because both
    /// differences are 0 and the z test sends 0 to Up.
    /// </summary>
    public dmChipPos.Dir whereFromMe( dmChipPos pos )
    {
        if( pos == this )
        {
            return Dir.Center;
        }

        pos -= this;
        int x = pos.x*pos.x;
        int z = pos.z*pos.z;

        if (x > z)
        {
            return (pos.x <= 0) ?  Dir.Left :  Dir.Right;
        }
        else
        {
            return (pos.z <= 0) ?  Dir.Up : Dir.Down;
        }
    }

    /// <summary>
    /// Moves in place by length along one axis. A negative length moves the other way, and Center
    /// does nothing.
    /// </summary>
    public void Step( dmChipPos.Dir dir , int length = 1 )
    {
        switch ( dir )
        {
            case Dir.Down:  z += length; break;
            case Dir.Left:  x -= length; break;
            case Dir.Up:    z -= length; break;
            case Dir.Right: x += length; break;
        }
    }

    /// <summary>
    /// Opposite direction with the given length, which is the same as Step(dir, -length).
    /// </summary>
    public void Backstep( dmChipPos.Dir dir , int length = 1 )
    {
        Step( Opposite( dir ) , length );
    }

    public void Set( int x , int y , int z )
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public void Set( int x , int z )
    {
        this.x = x;
        this.y = 0;
        this.z = z;
    }
    public void Reset()
    {
        x = y = z = 0;
    }

    /// <summary>
    /// Orders positions by squared distance along an axis chosen from the angle. The sectors are
    /// the same as in the angle-based Step, but each boundary goes to the higher sector. The angle
    /// is not normalised, so negative values and values of 360 or more use the first sector.
    /// Positions mirrored across the axis, such as x = 2 and x = -2, compare as 0. y only matters
    /// in the equality test.
    /// </summary>
    public static int  CompareTo( dmChipPos c1, dmChipPos c2 , float axis = 0.0f)
    {
        if (c1 == c2)
        {
            return 0;
        }

        int c1x = c1.x;
        int c1z = c1.z;
        int c2x = c2.x;
        int c2z = c2.z;
        int c1x2 = c1x * c1x;
        int c1z2 = c1z * c1z;
        int c2x2 = c2x * c2x;
        int c2z2 = c2z * c2z;

        // The first and third sectors compare x and the others compare z, falling back to the
        // other axis when both are 0 there. The sign flips between opposite sectors: with angle 0,
        // c1 (1,0,5) and c2 (3,0,0) give 9 - 1 = 8.
        if (axis >= 315 || axis < 45)
        {
            return (c1x != 0 || c2x != 0) ? (c2x2 - c1x2): (c2z2 - c1z2);
        }
        else if (axis < 135)
        {
            return (c1z != 0 || c2z != 0) ? (c1z2 - c2z2): (c1x2 - c2x2);
        }
        else if (axis < 225)
        {
            return (c1x != 0 || c2x != 0) ? (c1x2 - c2x2): (c1z2 - c2z2);
        }
        else
        {
            return (c1z != 0 || c2z != 0) ? (c2z2 - c1z2): (c2x2 - c1x2);
        }
    }

    /// <summary>
    /// x and z add, but y takes the larger of the two inputs: (1,2,3) + (1,5,1) = (2,5,4).
    /// </summary>
    public static dmChipPos operator +( dmChipPos c1, dmChipPos c2)
    {
        dmChipPos ret = new dmChipPos(c1.x + c2.x, 0, c1.z + c2.z);

        if (c1.y == c2.y)
        {
            ret.y = c1.y;
        }
        else
        {
            ret.y = (c1.y >= c2.y)? c1.y : c2.y;
        }
        return ret;
    }

    /// <summary>
    /// Same y rule as +: (3,1,3) - (1,4,1) gives (2,4,2).
    /// </summary>
    public static dmChipPos operator -( dmChipPos c1, dmChipPos c2)
    {
        dmChipPos ret = new dmChipPos(c1.x - c2.x, 0, c1.z - c2.z);

        if (c1.y == c2.y)
        {
            ret.y = c1.y;
        }
        else
        {
            ret.y = (c1.y >= c2.y)? c1.y : c2.y;
        }
        return ret;
    }

    public static dmChipPos operator *( dmChipPos c, int coef)
    {
        return new dmChipPos(c.x * coef, c.y, c.z * coef);
    }

    public static dmChipPos operator *( int coef, dmChipPos c)
    {
        return new dmChipPos(c.x * coef, c.y, c.z * coef);
    }

    /// <summary>
    /// Compares all three components, unlike isZero and Equals(x, z).
    /// </summary>
    public static bool operator==( dmChipPos c1, dmChipPos c2)
    {
        return ((c1.x == c2.x) && (c1.y == c2.y) && (c1.z == c2.z));
    }

    public static bool operator !=( dmChipPos c1, dmChipPos c2)
    {
        return !(c1 == c2);
    }


    public override bool Equals(System.Object obj)
    {
        // obj が null か、型が違うなら、等価ではない
        if (obj == null || this.GetType() != obj.GetType())
        {
            return false;
        }

        // 必要なメンバーの値を比較
        dmChipPos p = (dmChipPos)obj;
        return (x == p.x) &&
               (y == p.y) &&
               (z == p.z);
    }

    public bool Equals(dmChipPos other)
    {
        return (this.x == other.x && this.y == other.y && this.z == other.z);
    }

    public bool Equals(int x, int y, int z)
    {
        return (this.x == x && this.y == y && this.z == z);
    }

    public bool Equals(int x, int z)
    {
        return (this.x == x && this.z == z);
    }


    /// <summary>
    /// Weights the components by 100, 10 and 1, so (1,2,3) hashes to 123. Equal positions get equal
    /// hashes, and distinct ones can share a hash, such as (0,1,0) and (0,0,10).
    /// </summary>
    public override int GetHashCode()
    {
        return (x * 100) + (y * 10) + z;
    }


    /// <summary>
    /// x and z both get length, so a positive length gives a position that reports isSquare; floor
    /// becomes y.
    /// </summary>
    public static dmChipPos Liner(int length , int floor = 0 )
    {
        return new dmChipPos( length , floor , length);
    }
}
