/*
 * Plain serializable data holders for server replies: login, balance, transactions, password
 * changes, point transfers and spinner results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ChangePasswordResponse
{
    public bool success;
    public string message;
}

[Serializable]
public class Datum
{
    public int id;
    public string user_id;
    public string recipient_id;
    public string type;
    /// <summary>
    /// amount and balance are strings, and GameSelection shows them as text unchanged.
    /// </summary>
    public string amount;
    public string created_at;
    public string updated_at;
    /// <summary>
    /// GameSelection's transaction rows show user.username and receptionist.username from these two
    /// objects.
    /// </summary>
    public User user;
    public Receptionist receptionist;
}

[Serializable]
public class GameInitialTime
{
    public bool success;
    public string response;
    public string time;
}

[Serializable]
public class LoginResponse
{
    public bool success;
    public string message;
    public string token;
    public User user;
}

[Serializable]
public class LoginResult
{
    public bool success;
    public string data;
}

[Serializable]
public class PointsTranfer
{
    public bool success;
    public string message;
}

[Serializable]
public class Receptionist
{
    public int id;
    public string name;
    public string username;
    public string role;
    public string balance;
    public string active;
    public string last_login;
    public string user_id;
    /// <summary>
    /// Receptionist types last_login as string, while User types it as DateTime.
    /// </summary>
    public DateTime created_at;
    public DateTime updated_at;
    public bool online_status;
}

[Serializable]
public class SetNumberPonint
{
    public bool success;
    public string message;
    public int total;
}

[Serializable]
public class SpinnerHistory
{
    /// <summary>
    /// One list per ordinal key, _1st through _10th; the leading underscore makes names that start
    /// with a digit valid C# identifiers.
    /// </summary>
    public List<string> _1st;
    public List<string> _2nd;
    public List<string> _3rd;
    public List<string> _4th;
    public List<string> _5th;
    public List<string> _6th;
    public List<string> _7th;
    public List<string> _8th;
    public List<string> _9th;
    public List<string> _10th;
    public int game_id;
    public int pid;
    public bool success;
    public string response;
}

[Serializable]
public class SpinnerNumber
{
    public bool success;
    public string response;
    public string spinner_number;
    public string center_image_name;
    public int game_id;
    public int pid;
}

[Serializable]
public class UpdatePoints
{
    public bool success;
    public int addon_balance;
}

[Serializable]
public class User
{
    public int id;
    public string name;
    public string username;
    public string role;
    public string balance;
    public string active;
    public DateTime last_login;
    public string user_id;
    public DateTime created_at;
    public DateTime updated_at;
    public bool online_status;
}

[Serializable]
public class UserBalance
{
    public bool success;
    public string balance;
}

[Serializable]
public class UserTransactions
{
    public bool success;
    /// <summary>
    /// Despite its name, message holds the transaction records that GameSelection.LoadTransactions
    /// turns into rows.
    /// </summary>
    public List<Datum> message;
}

[Serializable]
public class _SpinnerHistory
{
    /// <summary>
    /// Wrapper holding one SpinnerHistory under the key spinnerHistory.
    /// </summary>
    public SpinnerHistory spinnerHistory;
}
