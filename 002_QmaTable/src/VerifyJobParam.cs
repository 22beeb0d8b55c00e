/*
 * Abstract verification parameters: a bFull flag and a mapping from a name to a path.
 */
using System.Security.Cryptography;
using UnityEngine;

abstract class VerifyJobParam
{
    public abstract bool bFull { get; }
    public abstract string MakaPath(string name);
}
