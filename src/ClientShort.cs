/*
 * Identifies a client by id alone; Equals ignores the onesignal field.
 */
using System;

public class ClientShort : IEquatable<ClientShort>
{
    public int id;
    public string onesignal;

    public bool Equals(ClientShort other)
    {
        return id == other.id;
    }
}
