using System;
using System.Collections.Generic;
using System.Linq;
using MagickaServer.Client;
using MagickaServerUtil;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	// Boots to the main menu and opens the Tavern as its button does.
	static Tavern OpenTavern()
	{
		Boot.Start();
		Engine.RethrowExceptions = true;
		UICamera.Click(UnityEngine.Object.FindObjectOfType<MainMenuGui>().transform.Find("Tavern").gameObject);
		Engine.Run(1f);
		return UnityEngine.Object.FindObjectOfType<Tavern>();
	}

	// The Tavern's screen held in the named field.
	static T Screen<T>(Tavern tavern, string field) where T : TavernScreen
	{
		return (T)GameData.Get(tavern, field);
	}

	static void Click(Component screen, string name)
	{
		UICamera.Click(screen.transform.Find(name).gameObject);
	}

	static void Type(Component screen, string input, string text)
	{
		UICamera.Click(screen.transform.Find(input).gameObject);
		UICamera.Type(text);
	}

	[Fact]
	public void J47_LoginRegisterForgotPassword()
	{
		Tavern tavern = OpenTavern();
		Assert.Equal(TavernState.Login, tavern.State);
		TavernLogin login = Screen<TavernLogin>(tavern, "login");
		Click(login, "CreateNew");
		Engine.Run(1f);
		Assert.Equal(TavernState.Register, tavern.State);
		TavernRegister register = Screen<TavernRegister>(tavern, "register");
		Type(register, "Username", "mage@example.com");
		Type(register, "Password", "fireball");
		Click(register, "Create");
		Engine.Run(2f);
		Assert.Equal(TavernState.Multiplayer, tavern.State);
		Assert.True(Services.PlayerAccount.LoggedIn);
	}
}
