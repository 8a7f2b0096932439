/*
 * Exception for a player that already exists, built from either an input ID alone or an actor ID
 * and connection ID pair.
 */
using System;

[Serializable]
public class PlayerExistsException : Exception
{
    public PlayerExistsException(int inputID) : base(String.Format($" already exisits with inputID ID: {inputID}")) { }
    public PlayerExistsException(int actor_id, int conn_id) : base(String.Format($"Local PlayerPrefs already exisits with ActorID: {actor_id} and connection ID: {conn_id}")) { }
}
