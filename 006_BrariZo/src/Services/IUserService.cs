/*
 * User contract: InitializeUser with an optional refresh, then getters for the user, its id in
 * several forms, and logout.
 */
using System;
using System.Threading.Tasks;
using BrariZo.Models;

namespace BrariZo.Services;

public interface IUserService
{
    public Task InitializeUser(bool refresh = false);
    public UserModel GetUser();
    public Guid GetUserId();
    public string GetPrefixedUserId();
    public Task<string> GetUserIdAsync();
    public string GetLocalUserId();
    public void Logout();
}
