/*
 * Keeps a paged, filterable and sortable view of alarm records for a UI to bind to. Two observable
 * lists on the controller feed one private list through their CollectionChanged handlers: one list
 * holds instant alarms and the other summarized alarms, and each record is tagged with its source.
 * Any change to that list, the page, the filter or the sort ends in LoadPagedItems. That method
 * filters by the selected alarm name, recomputes the page count, clamps the current page and
 * refills PaginacaoAlarmes. The four page commands only move CurrentPage, and its setter triggers
 * the reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados
{
    [SuppressMessage("ReSharper", "ParameterHidesMember")]
    public class ModeloApresentacaoListaDeAlarmesHidraulico : PresentationModelBase<Void, Void>
    {
        /// <summary> Nome da coluna a organizar os dados da lista </summary>
        private string sortColumnName;
        // Indica a ordem de organização dos dados da lista [true: crescente] [false: decrescente]
        private bool sortAscending;
        /// <summary>
        /// LoadPagedItems pulls it down to TotalPages when it lies above that count, and the page
        /// commands keep it at 1 or more.
        /// </summary>
        private int currentPage = 1; // Current page (1-based index)
        /// <summary>
        /// Fixed at 5 in the shown code; both the page count and the Skip offset depend on it, so
        /// it must stay above zero.
        /// </summary>
        private int itemsPerPage = 5; // Number of items to display per page
        /// <summary>
        /// Starts with the "---" entry, which LoadPagedItems treats like null to show every alarm;
        /// each alarm name first seen by either event handler is appended once, and no entry is
        /// ever removed.
        /// </summary>
        public ObservableCollection<string> TiposDeAlarme { get; } = ["---"]; // Lista de tipos de alarmes
        /// <summary>
        /// Holds every alarm from both sources, inserted newest first; the AlarmeResumido flag lets
        /// each Reset handler drop only its own records, and SortPaginacaoAlarmes replaces this
        /// list with a reordered copy.
        /// </summary>
        private List<AlarmData> listTodasAlarmes = [];
        /// <summary>
        /// Holds only the records of the current page; it is cleared and refilled on each reload,
        /// so the same instance stays bound.
        /// </summary>
        public ObservableCollection<AlarmData> PaginacaoAlarmes { get; } = []; // Listagem paginada dos alarmes
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand comandoNextPage;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand comandoPreviousPage;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand comandoFirstPage;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand comandoLastPage;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int totalPages = 1;
        /// <summary>
        /// Null or "---" means no filter; any other value keeps only alarms whose Name equals it
        /// exactly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string tipoDeAlarmeSelecionado;

        /* Construtor */
        public ModeloApresentacaoListaDeAlarmesHidraulico(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
        {
            /* Inicializacao */
            ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
            /* Adicao de comandos */
            // Paginação
            ComandoNextPage = new SynchronizedCommand(FuncaoNextPage);
            ComandoPreviousPage = new SynchronizedCommand(FuncaoPreviousPage);
            ComandoFirstPage = new SynchronizedCommand(FuncaoFirstPage);
            ComandoLastPage = new SynchronizedCommand(FuncaoLastPage);
            /* Adicao de Eventos */
            // Evento para identificar alteração na lista de alarmes instantaneos
            ModeloAplicacaoControladorVeiculoGuia.ListaApontamentoAlarmes.CollectionChanged += ListBibliotecaAlarme_CollectionChanged;
            // Evento para identificar alteração na lista de alarmes resumidos
            ModeloAplicacaoControladorVeiculoGuia.ListaApontamentoAlarmesResumido.CollectionChanged += ListBibliotecaAlarmeResumido_CollectionChanged;
        }

        /// <summary>
        /// Raises PropertyChanged only when a different command is assigned; the other three
        /// command properties repeat this pattern.
        /// </summary>
        public ICommand ComandoNextPage
        {
            get => comandoNextPage;
            set
            {
                if (Equals(comandoNextPage, value)) return;
                comandoNextPage = value;
                OnPropertyChanged(nameof(ComandoNextPage));
            }
        }
        public ICommand ComandoPreviousPage
        {
            get => comandoPreviousPage;
            set
            {
                if (Equals(comandoPreviousPage, value)) return;
                comandoPreviousPage = value;
                OnPropertyChanged(nameof(ComandoPreviousPage));
            }
        }
        public ICommand ComandoFirstPage
        {
            get => comandoFirstPage;
            set
            {
                if (Equals(comandoFirstPage, value)) return;
                comandoFirstPage = value;
                OnPropertyChanged(nameof(ComandoFirstPage));
            }
        }
        public ICommand ComandoLastPage
        {
            get => comandoLastPage;
            set
            {
                if (Equals(comandoLastPage, value)) return;
                comandoLastPage = value;
                OnPropertyChanged(nameof(ComandoLastPage));
            }
        }
        public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia { get; }
        /// <summary>
        /// Every real change reloads the page, so the commands need only change this value. When
        /// LoadPagedItems clamps it, this setter runs again and reloads with the clamped value;
        /// that nested call finds the page already in range and stops.
        /// </summary>
        public int CurrentPage // Current page number
        {
            get => currentPage;
            set
            {
                if (currentPage == value) return;
                currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
                LoadPagedItems();
            }
        }
        /// <summary>
        /// Setting the current column again flips the direction without raising PropertyChanged,
        /// and a new column starts ascending. For example, setting "Name" sorts A to Z and setting
        /// "Name" again sorts Z to A, while the page number is kept, not reset.
        /// </summary>
        public string SortColumnName // Column to sort by
        {
            get => sortColumnName;
            set
            {
                if (sortColumnName == value)
                {
                    sortAscending = !sortAscending; // Inverte a organizacao
                    SortPaginacaoAlarmes();

                }
                else
                {
                    sortColumnName = value;
                    OnPropertyChanged(nameof(SortColumnName));
                    sortAscending = true; // Organiza de forma crescente
                    SortPaginacaoAlarmes();
                }
            }
        }
        public string TipoDeAlarmeSelecionado
        {
            get => tipoDeAlarmeSelecionado;
            set
            {
                // Changing the filter shows the filtered list again from its first page.
                if (string.Equals(tipoDeAlarmeSelecionado, value, StringComparison.Ordinal)) return;
                tipoDeAlarmeSelecionado = value;
                OnPropertyChanged(nameof(TipoDeAlarmeSelecionado));
                // Setting CurrentPage reloads only when the page actually changes, so the explicit
                // reload below covers the case where the page was already 1.
                CurrentPage = 1;
                LoadPagedItems();
            }
        }
        public int TotalPages
        {
            get => totalPages;
            set
            {
                if (totalPages == value) return;
                totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        // Load items based on current page and page size
        public void LoadPagedItems()
        {
            // Recarrega a lista paginada a cada mudança na listagem total ou troca de página
            switch (TipoDeAlarmeSelecionado)
            {
                case null:
                case "---":
                    {
                        // Ceiling rounds a partial page up: 12 alarms at 5 per page give 2.4, so 3
                        // pages. An empty list gives 0, which is raised to 1 so that page 1 simply
                        // shows nothing.
                        TotalPages = Math.Max(1, (int)Math.Ceiling((double)listTodasAlarmes.Count / itemsPerPage));
                        // CurrentPage is 1-based, so page 3 skips 10 items and takes up to 5.
                        // If the list shrinks, CurrentPage moves back to the new last page.
                        CurrentPage = Math.Min(CurrentPage, TotalPages);
                        var itemsForPage = listTodasAlarmes.Skip((CurrentPage - 1) * itemsPerPage).Take(itemsPerPage); // Carrega os itens da página atual

                        // Clearing and re-adding keeps the same collection instance that bound
                        // views hold.
                        PaginacaoAlarmes.Clear();
                        foreach (var item in itemsForPage)
                        {
                            PaginacaoAlarmes.Add(item);
                        }
                        break;
                    }
                default:
                    {
                        // Uses an exact, case-sensitive match on Name; the result is materialized
                        // once because both its length and its items are used.
                        var tipoDeAlarme = listTodasAlarmes.Where(x => x.Name == TipoDeAlarmeSelecionado).ToArray();
                        TotalPages = Math.Max(1, (int)Math.Ceiling((double)tipoDeAlarme.Length / itemsPerPage));
                        // Same clamp as the unfiltered branch, needed when a Reset shrinks the
                        // filtered set below the current page.
                        CurrentPage = Math.Min(CurrentPage, TotalPages);
                        var itemsForPage = tipoDeAlarme.Skip((CurrentPage - 1) * itemsPerPage).Take(itemsPerPage); // Carrega os itens da página atual

                        PaginacaoAlarmes.Clear();
                        foreach (var item in itemsForPage)
                        {
                            PaginacaoAlarmes.Add(item);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Both run hooks complete at once; the list is filled only by the collection events, not
        /// by the run lifecycle.
        /// </summary>
        protected override Task OnRunFinishing() => Task.CompletedTask;
        protected override Task OnRunStarting(Void input) => Task.CompletedTask;

        /// <summary>
        /// Looks up the property named by SortColumnName on each record at sort time. A name that
        /// is not a public property of the record makes GetProperty return null and the sort throw,
        /// and the values must be comparable. OrderBy is stable, so records with equal values keep
        /// their earlier relative order.
        /// </summary>
        private void SortPaginacaoAlarmes()
        {
            // With no column chosen, the order stays as inserted, newest first.
            if (string.IsNullOrEmpty(SortColumnName))
            {
                return;
            }

            // Organiza a lista total dos alarmes através de Reflection
            listTodasAlarmes = sortAscending
                ? listTodasAlarmes.OrderBy(item => item.GetType().GetProperty(SortColumnName).GetValue(item, null)).ToList()
                : listTodasAlarmes.OrderByDescending(item => item.GetType().GetProperty(SortColumnName).GetValue(item, null)).ToList();

            // Repages the sorted list from the current page number.
            LoadPagedItems();
        }

        // Inclui novos apontamentos na lista "listTodasAlarmes"
        private void ListBibliotecaAlarme_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Reset change listTodasAlarmes, while Remove, Replace and Move leave it
            // as it is; every action still ends in a reload.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems == null)
                        {
                            break;
                        }

                        // Each new item must be an ApontamentoAlarme, or the foreach cast throws.
                        // Inserting each item at index 0 reverses a batch: NewItems [A, B] leaves
                        // the list starting B, A.
                        foreach (ApontamentoAlarme newItem in e.NewItems)
                        {
                            listTodasAlarmes.Insert(0,
                                new AlarmData(newItem.Identidade.IdentidadeAlarme, newItem.Identidade.DataHora.ToDateTime(), false));

                            // Index 0 reads back the record just inserted, so its Name joins the
                            // filter choices only once.
                            if (!TiposDeAlarme.Contains(listTodasAlarmes[0].Name))
                            {
                                TiposDeAlarme.Add(listTodasAlarmes[0].Name);
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset of the instant list drops only records with AlarmeResumido false,
                    // leaving summarized records in place.
                    listTodasAlarmes.RemoveAll(x => !x.AlarmeResumido);

                    break;
            }
            // Runs after every action so that TotalPages and the visible page follow the new
            // count.
            LoadPagedItems();
        }
        // Inclui novos apontamentos na lista "listTodasAlarmes"
        private void ListBibliotecaAlarmeResumido_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors the instant-alarm handler, but takes ApontamentoAlarmeResumido items and
            // tags them with AlarmeResumido true.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems == null)
                        {
                            break;
                        }

                        foreach (ApontamentoAlarmeResumido newItem in e.NewItems)
                        {
                            listTodasAlarmes.Insert(0,
                                new AlarmData(newItem.Identidade.IdentidadeAlarme, newItem.Identidade.DataHora.ToDateTime(), true));

                            if (!TiposDeAlarme.Contains(listTodasAlarmes[0].Name))
                            {
                                TiposDeAlarme.Add(listTodasAlarmes[0].Name);
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Drops only summarized records, so instant alarms survive a Reset of this
                    // list.
                    listTodasAlarmes.RemoveAll(x => x.AlarmeResumido);

                    break;
            }
            LoadPagedItems();
        }

        #region Comandos

        private void FuncaoNextPage()
        {
            // Bounded by TotalPages, so moving to the next page from the last page does nothing.
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
            }
        }
        private void FuncaoPreviousPage()
        {
            // Stops at page 1.
            if (CurrentPage > 1)
            {
                CurrentPage--;
            }
        }
        private void FuncaoFirstPage()
        {
            // Reloads only if the view is not already on page 1.
            CurrentPage = 1;
        }
        private void FuncaoLastPage()
        {
            // Jumps to the count computed by the last reload; with a single page, CurrentPage is
            // already 1 and no reload runs.
            CurrentPage = TotalPages;
        }

        #endregion


    }
}
