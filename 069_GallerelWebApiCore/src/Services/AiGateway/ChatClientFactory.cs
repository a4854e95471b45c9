/*
 * Turns AI provider settings and an optional API key into an IChatClient, or into a message saying
 * why none can be built. Build checks the model and resolves the endpoint, then picks a builder by
 * the exact provider string. A builder that returns null means a required value is missing, which
 * Missing turns into text, and an ArgumentException from an SDK becomes the problem message.
 * Ollama is built on a named HttpClient from the factory, and the other providers go through the
 * OpenAI client with the resolved endpoint.
 */
using System.ClientModel;
using System.Net.Http.Headers;
using Microsoft.Extensions.AI;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.WebClientCore.Services.Mcp;
using OllamaSharp;
using OpenAI;

namespace Gallerel.WebAPICore.Services.AiGateway;

/// <summary>
/// Builds the moving part that talks to the model, out of provider settings and an API key. One place for it,
/// so the probe an admin runs by hand and the chat a user opens both reach the model the same way.
/// </summary>
public sealed class ChatClientFactory(IHttpClientFactory httpClientFactory)
{
	/// <summary>Named <see cref="HttpClient"/> for the Ollama provider, so it can be given a deadline suited to a local model.</summary>
	public const string OllamaClientName = "OllamaClient";

	/// <summary>
	/// The client for these settings, or why there is none. Nothing here reaches the network - construction is
	/// cheap, and the chat loop is where the time-outs belong, since a tool call makes the exchange long in a
	/// way no single request deadline can bound.
	/// </summary>
	public ChatClientBuild Build(AiConfig config, string? apiKey)
	{
		// The model is checked for every provider, Azure included, even though Azure routes
		// requests by DeploymentName.
		if (string.IsNullOrWhiteSpace(config.Model))
		{
			return new ChatClientBuild(null, "No model is configured.");
		}

		var endpoint = ModelEndpoint.Resolve(config);
		if (endpoint.Endpoint is null)
		{
			return new ChatClientBuild(null, endpoint.Problem);
		}

		try
		{
			var address = endpoint.Endpoint.Address;
			// Provider names match exactly and are case-sensitive, so "ollama" falls through to
			// null and is reported as not supported.
			var client = config.Provider switch
			{
				"Ollama" => BuildOllama(config, address, apiKey),
				"OpenAI" => BuildOpenAI(config, address, apiKey),
				"AzureOpenAI" => BuildAzure(config, address, apiKey),
				"OpenAICompatible" => BuildCompatible(config, address, apiKey),
				_ => null,
			};

			// Only the OpenAI and Azure builders and unknown providers give null here; the Ollama
			// and compatible builders always return a client.
			return client is null
				? new ChatClientBuild(null, Missing(config))
				: new ChatClientBuild(client, null);
		}
		catch (ArgumentException exception)
		{
			// An endpoint the provider SDKs refuse before anything is sent: empty host, embedded credentials.
			return new ChatClientBuild(null, exception.Message);
		}
	}

	/// <summary>What is still needed before <paramref name="config"/> can reach its model, when it is something cloud-hosted that keeps its URL built in.</summary>
	private static string Missing(AiConfig config)
		=> config.Provider switch
		{
			"OpenAI" => "OpenAI needs an API key.",
			"AzureOpenAI" => "Azure OpenAI needs an endpoint, a deployment name and an API key.",
			_ => "The provider '" + config.Provider + "' is not supported.",
		};

	private OllamaApiClient BuildOllama(AiConfig config, Uri address, string? apiKey)
	{
		// The client is the factory's, so DI owns its lifetime and the empty base address it carries is never
		// the one used - the endpoint, with whatever path it was entered at, is.
		var http = httpClientFactory.CreateClient(OllamaClientName);
		// IHttpClientFactory hands out a new HttpClient on each call, so setting the base address
		// and auth header here does not affect other clients.
		http.BaseAddress = address;
		if (!string.IsNullOrWhiteSpace(apiKey))
		{
			// The bearer header is added only for a non-blank key, so a local Ollama that needs no
			// key gets no Authorization header.
			http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
		}

		// The configured model is given as the client's default model.
		return new OllamaApiClient(http, config.Model);
	}

	private static IChatClient? BuildOpenAI(AiConfig config, Uri address, string? apiKey)
	{
		// Without a key this returns null, which Build reports as "OpenAI needs an API key."
		if (string.IsNullOrWhiteSpace(apiKey))
		{
			return null;
		}

		var clientOptions = new OpenAIClientOptions { Endpoint = address };
		return new OpenAIClient(new ApiKeyCredential(apiKey), clientOptions)
			.GetChatClient(config.Model)
			.AsIChatClient();
	}

	private static IChatClient? BuildAzure(
		AiConfig config,
		Uri address,
		string? apiKey)
	{
		// A missing deployment name or key gives null; the message Build shows then also names the
		// endpoint, which Build has already resolved by this point.
		if (string.IsNullOrWhiteSpace(config.DeploymentName) || string.IsNullOrWhiteSpace(apiKey))
		{
			return null;
		}

		// Azure OpenAI is selected by its resource endpoint, and the deployment name stands where the model name
		// does in every other provider - it is what the request is routed to.
		var clientOptions = new OpenAIClientOptions { Endpoint = address };
		return new OpenAIClient(new ApiKeyCredential(apiKey), clientOptions)
			.GetChatClient(config.DeploymentName)
			.AsIChatClient();
	}

	private static IChatClient BuildCompatible(AiConfig config, Uri address, string? apiKey)
	{
		// When no key is given, the literal "no-key" is sent as the credential, so a compatible
		// server that ignores keys still gets a client.
		var credential = new ApiKeyCredential(string.IsNullOrWhiteSpace(apiKey) ? "no-key" : apiKey!);
		return new OpenAIClient(credential, new OpenAIClientOptions { Endpoint = address })
			.GetChatClient(config.Model)
			.AsIChatClient();
	}
}

/// <summary>
/// The result of building a client - a client when the settings allow one, otherwise why not. The same shape the
/// admin UI's probe uses, so a misconfigured chat is reported in words rather than by the first request failing.
/// </summary>
/// <param name="Client">The client, or null when the settings do not allow one - see <paramref name="Problem"/>.</param>
/// <param name="Problem">Why there is no client, or null when there is one.</param>
public sealed record ChatClientBuild(IChatClient? Client, string? Problem);
