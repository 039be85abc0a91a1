/*
 * Holds the signed-in account's nickname, id and email as a Unity asset. Reflect copies them in
 * and marks the account logged in, Reset restores guest values, and Data builds a new AccountData
 * from the current fields.
 */
using Nest.Networking.Account;
using UnityEngine;

[CreateAssetMenu(menuName = ("Account Data"))]
public class AccountDataBucket : ScriptableObject
{
    public string Nickname;
    public string AccountId;
    public string Email;
    
    public bool IsLogged { get; private set; }

    public void Reflect(AccountData data)
    {
        Nickname = data.Nickname;
        AccountId = data.AccountId;
        Email = data.Email;
        IsLogged = true;
    }

    public void Reset()
    {
        Nickname = "Guest";
        AccountId = "";
        Email = "";
        IsLogged = false;
    }

    public AccountData Data => new AccountData
    {
        AccountId = AccountId,
        Email = Email,
        Nickname = Nickname
    };
}
