/*
 * Turns each typed line into an action. The first word picks a built-in: leave, wait, show, back,
 * open, vehicle motion, alarm or guide command. Any other word is treated as an assignment, a
 * method call or an ICommand, looked up first on the current screen and then on the guide model.
 * Work that touches screens or the model is passed to the UI context's Executar so it runs on that
 * thread. After each action the terminal is given time to settle, and then the current screen's
 * type is printed.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Mathematics.Model.Geographic;

namespace Exemplo;

/// <summary>
/// Reads what a person presses on the terminal, one line at a time, and does it on the current screen
/// or on the guide model (see README for the lines it takes).
/// </summary>
public sealed class Interpretador
{
    private static readonly CultureInfo Invariante = CultureInfo.InvariantCulture;
    private readonly Terminal terminal;

    public Interpretador(Terminal terminal) => this.terminal = terminal;

    private object? TelaAtual => terminal.Navegacao.Current;

    /// <summary>Runs one line; returns false when the person asks to leave.</summary>
    public async Task<bool> ExecutarAsync(string linha)
    {
        linha = linha.Trim();
        if (linha.Length == 0 || linha.StartsWith('#')) return true;
        // The line is split at most in two, so the rest keeps its inner spaces; "guia Foo 1 2"
        // gives "guia" and "Foo 1 2".
        var partes = linha.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var nome = partes[0];
        var resto = partes.Length > 1 ? partes[1].Trim() : string.Empty;

        switch (nome)
        {
            case "sair":
                return false;
            case "esperar":
                // esperar, mostrar and sair return here, so they skip the settle wait and the
                // screen line at the end.
                await Task.Delay(int.Parse(resto, Invariante));
                return true;
            case "mostrar":
                Mostrar(resto == "guia" ? terminal.Guia : TelaAtual);
                return true;
            case "voltar":
                await NaInterface(Voltar);
                break;
            case "abrir":
                await NaInterface(() => terminal.AbrirAsync(resto));
                break;
            case "posicao":
                // posicao takes two numbers, passed to Position2D in the order typed. With fewer
                // than two, the indexing throws. Vehicle motion is called on this thread, not
                // through the UI context.
                var numeros = Numeros(resto);
                terminal.Veiculo.Mover(new Position2D(numeros[0], numeros[1]));
                break;
            case "andar":
                terminal.Veiculo.Andar(Numeros(resto)[0]);
                break;
            case "rumo":
                terminal.Veiculo.Rumo(Numeros(resto)[0]);
                break;
            case "velocidade":
                terminal.Veiculo.Velocidade((float)Numeros(resto)[0]);
                break;
            case "alarme":
                var alarme = resto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The first word is the alarm number; the word resumido anywhere after it picks
                // the summary form.
                await terminal.LevantarAlarmeAsync(int.Parse(alarme[0], Invariante), alarme.Contains("resumido"));
                break;
            case "guia":
                var comando = resto.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                // The guide model's command runs even when the current screen has a command of the
                // same name.
                await NaInterface(() => Executar(terminal.Guia, comando[0], comando.Length > 1 ? comando[1] : string.Empty));
                break;
            default:
                await NaInterface(() => ExecutarNaTela(nome, resto));
                break;
        }

        // Waiting here lets navigation started by the action finish before the current screen is
        // printed.
        await terminal.AguardarAsync();
        Console.WriteLine($"Tela: {TelaAtual?.GetType().Name ?? "(nenhuma)"}");
        return true;
    }

    private Task NaInterface(Func<Task> acao) => terminal.Contexto.Executar(acao);

    private Task ExecutarNaTela(string nome, string argumento)
    {
        var igual = nome.IndexOf('=');
        // This joins an assignment typed with a space before '='. For nome "Largura" and argumento
        // "= 3", nome becomes "Largura= 3" and igual becomes 7.
        if (igual < 0 && argumento.StartsWith('='))
        {
            nome += argumento;
            igual = nome.IndexOf('=');
        }

        if (igual > 0)
        {
            var caminho = nome[..igual].Split('.');
            // The value is the text after '=' plus the argument, unless the argument was the part
            // moved into nome. "Largura= 3" with an empty argument gives "3"; "Nome=" with "a b"
            // gives "a b".
            var valor = (nome[(igual + 1)..] + " " + argumento[(argumento.StartsWith('=') ? argumento.Length : 0)..]).Trim();
            // The first segment picks the owner: the screen if it has that property, else the
            // guide model. A missing middle segment leaves alvo null, and the final lookup then
            // throws.
            var alvo = Propriedade(TelaAtual, caminho[0]) != null ? TelaAtual : terminal.Guia;
            // A path (ParametrosEditavel.QuantidadeDeSecoes) sets a field of an object the model holds, as a view binds it.
            foreach (var parte in caminho[..^1])
                alvo = Propriedade(alvo, parte)?.GetValue(alvo);
            var propriedade = caminho[^1];
            var info = Propriedade(alvo, propriedade) ?? throw new InvalidOperationException($"'{propriedade}' não existe na tela nem no modelo guia");
            info.SetValue(alvo, Converter(valor, info.PropertyType));
            return Task.CompletedTask;
        }

        if (nome.EndsWith("()"))
        {
            InvocarMetodo(TelaAtual, nome[..^2]);
            return Task.CompletedTask;
        }

        // A bare word runs the screen's ICommand of that name if there is one, else the guide
        // model's command.
        var naTela = Propriedade(TelaAtual, nome)?.GetValue(TelaAtual) is ICommand;
        return Executar(naTela ? TelaAtual : terminal.Guia, nome, argumento);
    }

    private Task Executar(object? alvo, string nome, string argumento)
    {
        if (Propriedade(alvo, nome)?.GetValue(alvo) is not ICommand comando)
            throw new InvalidOperationException($"'{nome}' não é um comando da tela nem do modelo guia");
        // Execute is called synchronously and a completed task is returned, so any work the
        // command starts is covered only by the caller's settle step.
        comando.Execute(Argumento(argumento));
        return Task.CompletedTask;
    }

    private static PropertyInfo? Propriedade(object? alvo, string nome) =>
        alvo?.GetType().GetProperty(nome, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>The hardware back button: the screen's own handling, or else the host takes the screen off the stack.</summary>
    private Task Voltar()
    {
        // A screen with no non-public VoltarComBackButtonPress is popped by the terminal;
        // otherwise that method runs. With no screen at all, InvocarMetodo throws.
        var tela = TelaAtual;
        if (tela != null && tela.GetType().GetMethod("VoltarComBackButtonPress", BindingFlags.NonPublic | BindingFlags.Instance) == null)
            return terminal.FecharAsync(tela);
        InvocarMetodo(tela, "VoltarComBackButtonPress");
        return Task.CompletedTask;
    }

    private static void InvocarMetodo(object? alvo, string nome)
    {
        var metodo = alvo?.GetType().GetMethod(nome, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)
            ?? throw new InvalidOperationException($"'{nome}()' não existe na tela");
        metodo.Invoke(alvo, null);
    }

    /// <summary>
    /// The argument a view hands a command: true/false, a number, "secao N" (the section with its status switched),
    /// "poligono lat,lon ..." or "linhas lat,lon lat,lon ; lat,lon lat,lon", else the text itself; none gives null.
    /// </summary>
    private object? Argumento(string texto)
    {
        // The checks go in order: empty, then bool, then the keyword forms, and a number only
        // last. So "1" becomes the double 1.0, never an int.
        if (texto.Length == 0) return null;
        if (bool.TryParse(texto, out var logico)) return logico;
        var partes = texto.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        switch (partes[0])
        {
            case "secao":
                // secao N flips the Status of item N in the guide model's StatusDasSessoes and
                // hands that item over already switched. If item 0 is on, "secao 0" passes it off.
                var secoes = (IList)Propriedade(terminal.Guia, "StatusDasSessoes")!.GetValue(terminal.Guia)!;
                var secao = (ConfiguracaoSecao)secoes[int.Parse(partes[1], Invariante)]!;
                secao.Status = !secao.Status;
                return secao;
            case "poligono":
                return new GeoPolygon2D(Posicoes(partes[1]));
            case "linhas":
                // Each ';' starts a new polyline, so "linhas 1,2 3,4 ; 5,6 7,8" gives two
                // polylines of two points each.
                return partes[1].Split(';').Select(l => new GeoPolyLine2D(Posicoes(l))).ToArray();
        }

        return double.TryParse(texto, NumberStyles.Float, Invariante, out var numero) ? numero : texto;
    }

    private static Position2D[] Posicoes(string texto) =>
        texto.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split(','))
            .Select(p => new Position2D(double.Parse(p[0], Invariante), double.Parse(p[1], Invariante)))
            .ToArray();

    private static double[] Numeros(string texto) =>
        texto.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, Invariante)).ToArray();

    private static object? Converter(string valor, Type tipo)
    {
        var basico = Nullable.GetUnderlyingType(tipo) ?? tipo;
        // The text null becomes null only for a nullable value type or a reference type.
        if (valor == "null" && (basico != tipo || !tipo.IsValueType)) return null;
        if (basico == typeof(string)) return valor;
        if (basico.IsEnum) return Enum.Parse(basico, valor);
        // A quantity (a length in metres) from its number.
        if (!basico.IsPrimitive && basico.GetConstructor([typeof(double)]) is { } quantidade) return quantidade.Invoke([double.Parse(valor, Invariante)]);
        return Convert.ChangeType(valor, basico, Invariante);
    }

    private static void Mostrar(object? alvo)
    {
        if (alvo == null)
        {
            Console.WriteLine("(nenhuma tela)");
            return;
        }

        Console.WriteLine($"== {alvo.GetType().Name}");
        // Indexers and commands are skipped. A getter that throws shows the inner exception's type
        // in angle brackets, and the listing carries on.
        foreach (var propriedade in alvo.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.Name))
        {
            if (propriedade.GetIndexParameters().Length > 0 || typeof(ICommand).IsAssignableFrom(propriedade.PropertyType)) continue;
            object? valor;
            try { valor = propriedade.GetValue(alvo); }
            catch (TargetInvocationException e) { valor = $"<{e.InnerException?.GetType().Name}>"; }
            Console.WriteLine($"  {propriedade.Name} = {Texto(valor)}");
        }
    }

    /// <summary>
    /// The string case comes before IEnumerable so text is not listed char by char. Collections
    /// show their first 12 items, then ", ..." if there are more.
    /// </summary>
    private static string Texto(object? valor) => valor switch
    {
        null => "null",
        string s => s,
        IFormattable f => f.ToString(null, Invariante),
        IEnumerable itens => "[" + string.Join(", ", itens.Cast<object?>().Take(12).Select(Texto)) + (itens.Cast<object?>().Count() > 12 ? ", ..." : "") + "]",
        // A row a view shows field by field (e.g. an alarm row): its properties.
        ValueType when valor.ToString() == valor.GetType().ToString() =>
            "{" + string.Join(" ", valor.GetType().GetProperties().Select(p => $"{p.Name}={Texto(p.GetValue(valor))}")) + "}",
        _ => valor.ToString() ?? string.Empty
    };
}
