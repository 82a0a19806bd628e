/*
 * Holds a user account as it is read from and written to JSON. It carries identity and role ids as
 * System.Guid, name and organization text, the list of Process entries, account state flags, and
 * password expiration settings. The password and salt strings have no JsonIgnore, so they are
 * serialized like every other property and appear in any JSON produced from a User.
 * GetUserFullname is the only behaviour; it builds a display string from the two name parts
 * without touching any other state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ArcAir.Models;

public class User
{
    private Guid id;
    private string name;
    private string firstName;
    private string lastName;
    private string organization;
    private string password;
    private string salt;
    private List<Process> processes;
    private Guid roleId;
    private bool isActive;
    private bool isFirstLogin;
    private string passwordExpirationTimestamp;
    private int passwordExpirationDuration;
    private string passwordExpirationUnit;
    /// <summary>
    /// System.Guid, unlike the string guids in the sensor models. An absent key leaves Guid.Empty,
    /// and text that is not a GUID makes deserialization fail.
    /// </summary>
    [JsonProperty("id")]
    public Guid Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    [JsonProperty("name")]
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    [JsonProperty("firstName")]
    public string FirstName
    {
        get
        {
            return firstName;
        }
        set
        {
            firstName = value;
        }
    }

    [JsonProperty("lastName")]
    public string LastName
    {
        get
        {
            return lastName;
        }
        set
        {
            lastName = value;
        }
    }

    [JsonProperty("organization")]
    public string Organization
    {
        get
        {
            return organization;
        }
        set
        {
            organization = value;
        }
    }

    [JsonProperty("password")]
    public string Password
    {
        get
        {
            return password;
        }
        set
        {
            password = value;
        }
    }

    [JsonProperty("salt")]
    public string Salt
    {
        get
        {
            return salt;
        }
        set
        {
            salt = value;
        }
    }

    /// <summary>
    /// Null rather than empty when the key is absent; a JSON [] gives an empty list.
    /// </summary>
    [JsonProperty("processes")]
    public List<Process> Processes
    {
        get
        {
            return processes;
        }
        set
        {
            processes = value;
        }
    }

    /// <summary>
    /// Same rules as Id: an absent key gives Guid.Empty, and that value passes deserialization
    /// without complaint.
    /// </summary>
    [JsonProperty("roleId")]
    public Guid RoleId
    {
        get
        {
            return roleId;
        }
        set
        {
            roleId = value;
        }
    }

    [JsonProperty("isActive")]
    public bool IsActive
    {
        get
        {
            return isActive;
        }
        set
        {
            isActive = value;
        }
    }

    [JsonProperty("isFirstLogin")]
    public bool IsFirstLogin
    {
        get
        {
            return isFirstLogin;
        }
        set
        {
            isFirstLogin = value;
        }
    }

    /// <summary>
    /// Kept as a string, so no date parsing or time-zone handling happens here. No code in this
    /// class combines the timestamp with PasswordExpirationDuration or PasswordExpirationUnit.
    /// </summary>
    [JsonProperty("passwordExpirationTimestamp")]
    public string PasswordExpirationTimestamp
    {
        get
        {
            return passwordExpirationTimestamp;
        }
        set
        {
            passwordExpirationTimestamp = value;
        }
    }

    [JsonProperty("passwordExpirationDuration")]
    public int PasswordExpirationDuration
    {
        get
        {
            return passwordExpirationDuration;
        }
        set
        {
            passwordExpirationDuration = value;
        }
    }

    [JsonProperty("passwordExpirationUnit")]
    public string PasswordExpirationUnit
    {
        get
        {
            return passwordExpirationUnit;
        }
        set
        {
            passwordExpirationUnit = value;
        }
    }

    /// <summary>
    /// C# string concatenation treats null as empty, and no trimming is done. FirstName "A" with a
    /// null LastName gives "A " with a trailing space, and two null names give a single space.
    /// </summary>
    public string GetUserFullname()
    {
        return FirstName + " " + LastName;
    }
}
