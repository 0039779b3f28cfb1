// Weldeza.Shared.Models.Task would otherwise clash with System.Threading.Tasks.Task in every
// file that imports both namespaces; the model is always written fully qualified in this project.
global using Task = System.Threading.Tasks.Task;
