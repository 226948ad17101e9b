/*
 * Plain x, y, z holder for saving a Vector3; ToVector3 rebuilds the same vector.
 */
using UnityEngine;

public class SerializeVector3
{
    public float x, y, z;

    public SerializeVector3(Vector3 pos)
    {
        this.x = pos.x;
        this.y = pos.y;
        this.z = pos.z;
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x,y,z);
    }


}
