/*
 * Activates the program offline and, with consent, reports license use on a timer. Validar accepts
 * a Base64 payload and a Base64 RSA signature joined by a dot, checks the signature against a
 * public key kept as an embedded resource, and only then parses the payload as JSON. Abrir
 * revalidates the serial saved for the current user and shows the activation dialog only when that
 * fails. ConexaoLicenca asks for consent once, stores the answer and a random device id next to
 * the serial, and while consent holds it posts heartbeats.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using Microsoft.Win32;

namespace SelviTec {
internal sealed class DadosLicenca {
public string nome { get; set; }
public string produto { get; set; }
public string id { get; set; }
}

internal static class Licenca {
internal static string Nome;

/// <summary>
/// This throws InvalidOperationException for a wrong shape, a bad signature or unsuitable content,
/// and Convert raises FormatException for bad Base64. Callers treat any exception as "not
/// activated".
/// </summary>
internal static DadosLicenca Validar(string serial, string chave) {
// The limit of 16000 matches the MaxLength of the serial box, and it is checked before Trim, so
// surrounding whitespace counts toward it.
if (serial == null || serial.Length > 16000) throw new InvalidOperationException("Serial inválido.");
var partes = serial.Trim().Split('.');
if (partes.Length != 2) throw new InvalidOperationException("Serial inválido.");
var dados = Convert.FromBase64String(partes[0]);
var assinatura = Convert.FromBase64String(partes[1]);
using (var rsa = new RSACryptoServiceProvider()) {
rsa.PersistKeyInCsp = false;
rsa.FromXmlString(chave);
if (!rsa.VerifyData(dados, CryptoConfig.MapNameToOID("SHA256"), assinatura)) throw new InvalidOperationException("Assinatura da licença inválida.");
}
var json = Encoding.UTF8.GetString(dados);
var serializer = new JavaScriptSerializer { MaxJsonLength = 12000, RecursionLimit = 4 };
var licenca = serializer.Deserialize<DadosLicenca>(json);
// The product must equal the fixed string exactly, the name must be non-blank and at most 120
// characters long to match the name box, and the id only has to be non-blank.
if (licenca == null || licenca.produto != "Hyper" || string.IsNullOrWhiteSpace(licenca.nome) || licenca.nome.Length > 120 || string.IsNullOrWhiteSpace(licenca.id)) throw new InvalidOperationException("Licença incompatível.");
return licenca;
}

static string Chave() { using (var recurso = typeof(Licenca).Assembly.GetManifestResourceStream("Hyper.LicencaPublica.xml")) using (var leitura = new StreamReader(recurso)) return leitura.ReadToEnd(); }

internal static bool Abrir() {
// The stored serial is revalidated on every start, but the name is not rechecked here. Any
// failure, including a missing value, falls through to the dialog.
try { using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\SelviTec\Licenca")) if (chave != null) { Nome = Validar(Convert.ToString(chave.GetValue("Serial")), Chave()).nome; return true; } }
catch (Exception) { }
var janela = FerramentasJanela.CriarJanela(null, "Ativar Hyper", 590, 540);
janela.ResizeMode = ResizeMode.NoResize;
var painel = new System.Windows.Controls.StackPanel { Margin = new Thickness(28) }; janela.Content = painel;
painel.Children.Add(FerramentasJanela.Texto("Bem-vindo ao Hyper", 28));
painel.Children.Add(FerramentasJanela.Texto("Informe seu nome e o serial fornecido pela Obrevo Code. A validação é offline.", 14));
painel.Children.Add(FerramentasJanela.Texto("Nome da licença", 14));
var nome = new System.Windows.Controls.TextBox { Padding = new Thickness(10), MaxLength = 120 }; painel.Children.Add(nome);
painel.Children.Add(FerramentasJanela.Texto("Serial", 14));
var serial = new System.Windows.Controls.TextBox { Padding = new Thickness(10), Height = 110, MaxLength = 16000, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto };
painel.Children.Add(serial);
var estado = FerramentasJanela.Texto("", 12); painel.Children.Add(estado);
var ativada = false;
painel.Children.Add(FerramentasJanela.Botao("Ativar e continuar", () => { try {
var dados = Validar(serial.Text, Chave());
// The names are compared after trimming and ignoring case. The serial is saved only after both
// checks pass, so a failed attempt leaves the stored value as it was.
if (!string.Equals(nome.Text.Trim(), dados.nome.Trim(), StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException("O nome deve corresponder ao nome cadastrado na licença.");
using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\SelviTec\Licenca")) chave.SetValue("Serial", serial.Text.Trim());
Nome = dados.nome; ativada = true; janela.Close(); }
catch (Exception) { estado.Text = "Não foi possível ativar. Confira o nome e o serial fornecidos pela Obrevo Code."; } }));
janela.ShowDialog();
// Only the button handler sets ativada, so closing the window in any other way returns false.
return ativada;
}
/// <summary>
/// Returns the first whitespace-separated word of the licensed name, or of alternativa when no name
/// is set. "  A  B" gives "A", and a blank source gives "".
/// </summary>
internal static string PrimeiroNome(string alternativa) { return (string.IsNullOrWhiteSpace(Nome) ? alternativa : Nome).Trim().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? ""; }
}

internal static class ConexaoLicenca {
static System.Threading.Timer timer;
/// <summary>
/// This holds 1 while a heartbeat is being sent and 0 otherwise, and it is swapped with Interlocked
/// because the timer callbacks run on thread-pool threads.
/// </summary>
static int enviando;

internal static void Iniciar() {
using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\SelviTec\Licenca")) {
// Consent is asked only while InformarConexao is absent, and the stored 1 or 0 answers every later
// start. The device id is a random 32-hex-digit GUID created once per user.
if (chave.GetValue("InformarConexao") == null) {
var pergunta = Idioma.Ingles
? "Allow Obrevo Code to see this computer's name, license holder, Hyper version and last connection?\n\nThis helps track PCs using your license. No files or process lists are sent. Hyper continues working offline."
: "Permitir que a Obrevo Code veja o nome deste computador, o titular da licença, a versão do Hyper e a última conexão?\n\nIsso permite acompanhar os PCs que usam sua licença. Nenhum arquivo ou lista de processos é enviado. O Hyper continua funcionando offline.";
var resposta = MessageBox.Show(pergunta, Idioma.Ingles ? "License connection" : "Conexão da licença", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes;
chave.SetValue("InformarConexao", resposta ? 1 : 0);
}
if (Convert.ToInt32(chave.GetValue("InformarConexao", 0)) != 1) return;
if (chave.GetValue("Dispositivo") == null) chave.SetValue("Dispositivo", Guid.NewGuid().ToString("N"));
}
AtivarTimer();
Application.Current.Exit += delegate { if (timer != null) timer.Dispose(); };
}

internal static void Configurar(bool permitir) {
using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\SelviTec\Licenca")) { chave.SetValue("InformarConexao", permitir ? 1 : 0); if (chave.GetValue("Dispositivo") == null) chave.SetValue("Dispositivo", Guid.NewGuid().ToString("N")); }
// Setting timer back to null after disposing it lets a later AtivarTimer create a new one.
if (permitir) AtivarTimer(); else if (timer != null) { timer.Dispose(); timer = null; }
}

/// <summary>
/// The first send runs at once, then every three minutes.
/// </summary>
static void AtivarTimer() { if (timer == null) timer = new System.Threading.Timer(Enviar, null, TimeSpan.Zero, TimeSpan.FromMinutes(3)); }

static void Enviar(object estado) {
// A tick that arrives while the previous one is still sending returns immediately, and finally
// always clears the flag.
if (Interlocked.Exchange(ref enviando, 1) != 0) return;
try {
string serial, dispositivo;
using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\SelviTec\Licenca")) {
// Consent is reread on every tick.
if (chave == null || Convert.ToInt32(chave.GetValue("InformarConexao", 0)) != 1) return;
serial = Convert.ToString(chave.GetValue("Serial")); dispositivo = Convert.ToString(chave.GetValue("Dispositivo"));
}
var json = new JavaScriptSerializer().Serialize(new { action = "heartbeat", serial, device = dispositivo, pc = Environment.MachineName, version = typeof(Programa).Assembly.GetName().Version.ToString() });
var request = (HttpWebRequest)WebRequest.Create("https://obrevocode.example/selvitec/conexao/index.php");
// Redirects are not followed and each phase waits at most 8 seconds. The response body is ignored,
// disposing it releases the connection, and every error is swallowed so the next tick simply tries
// again.
request.Method = "POST"; request.ContentType = "application/json; charset=utf-8"; request.Timeout = 8000; request.ReadWriteTimeout = 8000; request.AllowAutoRedirect = false;
var bytes = Encoding.UTF8.GetBytes(json); request.ContentLength = bytes.Length;
using (var entrada = request.GetRequestStream()) entrada.Write(bytes, 0, bytes.Length);
using (request.GetResponse()) { }
}
catch (WebException erro) { if (erro.Response != null) erro.Response.Dispose(); }
catch (Exception) { }
finally { Interlocked.Exchange(ref enviando, 0); }
}
}
}
