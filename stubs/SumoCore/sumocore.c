/* Stand-in for the maker's simulation core (sumocore.dll), which can't be had. It exports every
 * call SumoCore binds, loads the model file that the slcompiler stand-in writes (variables, types,
 * positions, units, initial values), answers reads from that table and runs the text commands it
 * is sent on a session thread (a blocking one on its caller's thread, after those queued before
 * it): values stay what they are set to, "start"/"resume" move simulated
 * time to Sumo__StopTime in Sumo__DataComm steps and call the datacomm and finished callbacks.
 * No model is solved. Every licence call refuses. Built as an ELF library named sumocore.dll. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { REAL, INT, BOOL, STRING, REALARRAY }; /* type codes, as SumoCore reads them */
typedef int (*cb_t)(void *);
/* own: the variable that holds the value; an alias shares its original's type, position and value. */
typedef struct { char *name, *unit, *dim; int type, pos, own; } var_t;
typedef struct cmd { char *text; struct cmd *next; } cmd_t;
typedef struct store { char *name, **vals; int64_t time; struct store *next; } store_t;

typedef struct {
    pthread_mutex_t mu;
    pthread_cond_t cv;
    pthread_t thread;
    int alive, joinable, quit, running, first, steady, loaded;
    var_t *vars;
    int nvars, intact;
    char **vals, **init, *names;
    int64_t time;
    cb_t datacomm, message, finished;
    cmd_t *head, *tail;
    char *msgs, *out[8];
    int nout;
    store_t *stores;
    FILE *tsv;
    char **tsvcols;
    int ntsv;
} core_t;

static char *copy(const char *s) { return strdup(s ? s : ""); }
static char empty[1];

/* Messages are "<6-digit id> <text>", joined by the caller's delimiter when fetched. */
static void emit(core_t *c, const char *id, const char *text, const char *arg) {
    size_t n = c->msgs ? strlen(c->msgs) : 0, m = strlen(id) + strlen(text) + strlen(arg) + 4;
    c->msgs = realloc(c->msgs, n + m);
    sprintf(c->msgs + n, "%s%s %s%s", n ? "\n" : "", id, text, arg);
}

static int find(core_t *c, const char *name) {
    for (int i = 0; i < c->nvars; i++)
        if (!strcmp(c->vars[i].name, name)) return c->vars[i].own;
    return -1;
}

static int at(core_t *c, int type, int pos) {
    for (int i = 0; i < c->nvars; i++)
        if (c->vars[i].type == type && c->vars[i].pos == pos) return c->vars[i].own;
    return -1;
}

static void setval(core_t *c, int v, const char *text) {
    free(c->vals[v]);
    c->vals[v] = copy(text);
}

/* Element i of a ';'-joined array value; NULL past its end. */
static const char *element(const char *s, int i) {
    for (; i > 0 && s; i--) if ((s = strchr(s, ';'))) s++;
    return s && *s ? s : NULL;
}

static char *get(core_t *c, const char *name) {
    char buf[512], *p;
    snprintf(buf, sizeof buf, "%s", name);
    int idx = -1;
    if ((p = strchr(buf, '('))) { idx = atoi(p + 1); *p = 0; }
    int v = find(c, buf);
    if (v < 0) return NULL;
    if (idx < 0) return copy(c->vals[v]);
    const char *e = element(c->vals[v], idx);
    return e ? strndup(e, strcspn(e, ";")) : NULL;
}

static void set(core_t *c, const char *name, const char *text) {
    char buf[512], *p;
    snprintf(buf, sizeof buf, "%s", name);
    if (!(p = strchr(buf, '('))) {
        int v = find(c, buf);
        if (v >= 0) setval(c, v, text);
        return;
    }
    int idx = atoi(p + 1), v;
    *p = 0;
    if ((v = find(c, buf)) < 0) return;
    const char *s = c->vals[v], *e = element(s, idx);
    if (!e) return;
    size_t head = e - s, tail = strcspn(e, ";");
    char *n = malloc(strlen(s) + strlen(text) + 1);
    sprintf(n, "%.*s%s%s", (int)head, s, text, e + tail);
    free(c->vals[v]);
    c->vals[v] = n;
}

static int64_t getint(core_t *c, const char *name) {
    int v = find(c, name);
    return v < 0 ? 0 : (int64_t)strtod(c->vals[v], NULL);
}

static void settime(core_t *c, int64_t t) {
    char buf[32];
    c->time = t;
    snprintf(buf, sizeof buf, "%lld", (long long)t);
    set(c, "Sumo__Time", buf);
}

static char **copyvals(core_t *c, char **from) {
    char **to = calloc(c->nvars, sizeof *to);
    for (int i = 0; i < c->nvars; i++) to[i] = from[i] ? copy(from[i]) : NULL;
    return to;
}

static void freevals(core_t *c, char **v) {
    if (!v) return;
    for (int i = 0; i < c->nvars; i++) free(v[i]);
    free(v);
}

/* Splits one command into words; a quoted word keeps its spaces. */
static int words(char *s, char **w, int max) {
    int n = 0;
    while (n < max) {
        while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
        if (!*s) break;
        if (*s == '"') {
            w[n++] = ++s;
            while (*s && *s != '"') s++;
        } else {
            w[n++] = s;
            while (*s && *s != ' ' && *s != '\t' && *s != '\r' && *s != '\n') s++;
        }
        if (*s) *s++ = 0;
    }
    return n;
}

/* Writes "name<TAB>value" for every stored value. */
static int writevals(core_t *c, FILE *f, char **vals) {
    for (int i = 0; i < c->nvars; i++)
        if (c->vars[i].own == i) fprintf(f, "%s\t%s\n", c->vars[i].name, vals[i]);
    return 0;
}

static void readvals(core_t *c, FILE *f, char **vals) {
    char line[65536];
    while (fgets(line, sizeof line, f)) {
        char *tab = strchr(line, '\t');
        if (!tab) break;
        *tab++ = 0;
        tab[strcspn(tab, "\r\n")] = 0;
        int v = find(c, line);
        if (v >= 0) { free(vals[v]); vals[v] = copy(tab); }
    }
}

static store_t **findstore(core_t *c, const char *name) {
    store_t **s = &c->stores;
    while (*s && strcmp((*s)->name, name)) s = &(*s)->next;
    return s;
}

static void storevals(core_t *c, const char *name, char **vals, int64_t time) {
    store_t **s = findstore(c, name);
    if (!*s) { *s = calloc(1, sizeof **s); (*s)->name = copy(name); }
    freevals(c, (*s)->vals);
    (*s)->vals = vals;
    (*s)->time = time;
}

static void run(core_t *c, char *text);

static void command(core_t *c, char *s) {
    char *w[64];
    int n = words(s, w, 64);
    if (!n || w[0][0] == '#') return;
    if (!strcmp(w[0], "exit")) c->quit = 1;
    else if (!strcmp(w[0], "set") && n >= 3) {
        size_t len = 1;
        for (int i = 2; i < n; i++) len += strlen(w[i]) + 1;
        char *v = calloc(1, len);
        for (int i = 2; i < n; i++) { if (i > 2) strcat(v, ";"); strcat(v, w[i]); }
        set(c, w[1], v);
        free(v);
    } else if (!strcmp(w[0], "start")) {
        settime(c, 0);
        c->running = c->first = 1;
        emit(c, "530002", "simulation started", "");
    } else if (!strcmp(w[0], "resume")) {
        c->running = 1;
        emit(c, "530008", "simulation continued", "");
    } else if (!strcmp(w[0], "pause") || !strcmp(w[0], "stop")) {
        c->running = 0;
        emit(c, "530003", "simulation stopped", "");
    } else if (!strcmp(w[0], "mode") && n > 1) {
        c->steady = !strcmp(w[1], "steady");
        emit(c, "530020", "running mode: ", w[1]);
    } else if (!strcmp(w[0], "reset")) {
        freevals(c, c->vals);
        c->vals = copyvals(c, c->init);
        c->running = 0;
        settime(c, 0);
        emit(c, "530011", "model reset", "");
    } else if (!strcmp(w[0], "maptoic")) {
        freevals(c, c->init);
        c->init = copyvals(c, c->vals);
    } else if (!strcmp(w[0], "message")) {
        size_t len = 1;
        for (int i = 1; i < n; i++) len += strlen(w[i]) + 1;
        char *m = calloc(1, len);
        for (int i = 1; i < n; i++) { strcat(m, w[i]); strcat(m, " "); }
        emit(c, "530001", m, "");
        free(m);
    } else if (!strcmp(w[0], "store") && n > 1) {
        storevals(c, w[1], copyvals(c, c->vals), c->time);
    } else if (!strcmp(w[0], "restore") && n > 1) {
        store_t *st = *findstore(c, w[1]);
        if (!st) return;
        freevals(c, c->vals);
        c->vals = copyvals(c, st->vals);
        settime(c, st->time);
        emit(c, "530013", "system state restored: ", w[1]);
    } else if (!strcmp(w[0], "delprestore") && n > 1) {
        for (store_t **s = &c->stores; *s;) {
            store_t *st = *s;
            if (strncmp(st->name, w[1], strlen(w[1]))) { s = &st->next; continue; }
            *s = st->next;
            freevals(c, st->vals);
            free(st->name);
            free(st);
        }
    } else if (!strcmp(w[0], "savestates") && n > 1) {
        FILE *f = fopen(w[1], "w");
        if (!f) { emit(c, "430030", "cannot save system state ", w[1]); return; }
        writevals(c, f, c->vals);
        fclose(f);
        emit(c, "530045", "system state saved ", w[1]);
    } else if (!strcmp(w[0], "loadstates") && n > 1) {
        FILE *f = fopen(w[1], "r");
        if (!f) { emit(c, "430030", "cannot load system state ", w[1]); return; }
        readvals(c, f, c->vals);
        fclose(f);
        for (int i = 2; i < n; i++)
            if (!strcmp(w[i], "-maptoic")) { freevals(c, c->init); c->init = copyvals(c, c->vals); }
        emit(c, "530041", "system state loaded ", w[1]);
    } else if (!strcmp(w[0], "savestorages") && n > 1) {
        FILE *f = fopen(w[1], "w");
        if (!f) return;
        for (store_t *st = c->stores; st; st = st->next) {
            fprintf(f, "[%s]\t%lld\n", st->name, (long long)st->time);
            writevals(c, f, st->vals);
        }
        fclose(f);
    } else if (!strcmp(w[0], "loadstorages") && n > 1) {
        FILE *f = fopen(w[1], "r");
        char line[4096];
        while (f && fgets(line, sizeof line, f) && line[0] == '[') {
            char *end = strchr(line, ']');
            if (!end) break;
            *end = 0;
            char **vals = copyvals(c, c->vals);
            readvals(c, f, vals);
            storevals(c, line + 1, vals, strtoll(end + 2, NULL, 10));
        }
        if (f) fclose(f);
    } else if (!strcmp(w[0], "execute") && n > 1) {
        FILE *f = fopen(w[1], "r");
        if (!f) return;
        fseek(f, 0, SEEK_END);
        long len = ftell(f);
        char *text = calloc(1, len + 1);
        fseek(f, 0, SEEK_SET);
        len = fread(text, 1, len, f);
        fclose(f);
        run(c, text);
        free(text);
    } else if (!strcmp(w[0], "writetsv")) {
        if (c->tsv) { fclose(c->tsv); c->tsv = NULL; emit(c, "530047", "tsv file closed", ""); }
        for (int i = 0; i < c->ntsv; i++) free(c->tsvcols[i]);
        c->ntsv = 0;
        FILE *h = n > 2 ? fopen(w[2], "r") : NULL;
        if (n > 1 && (c->tsv = fopen(w[1], "w"))) {
            char line[1024];
            while (h && fgets(line, sizeof line, h)) {
                line[strcspn(line, "\r\n")] = 0;
                if (!*line) continue;
                c->tsvcols = realloc(c->tsvcols, (c->ntsv + 1) * sizeof *c->tsvcols);
                c->tsvcols[c->ntsv++] = copy(line);
                fprintf(c->tsv, "%s%s", c->ntsv > 1 ? "\t" : "", line);
            }
            fputc('\n', c->tsv);
        }
        if (h) fclose(h);
    }
}

/* Commands are split at ';' and line ends outside quotes. */
static void run(core_t *c, char *text) {
    int quoted = 0;
    char *start = text;
    for (char *p = text;; p++) {
        if (*p == '"') quoted = !quoted;
        if (*p && (quoted || (*p != ';' && *p != '\n'))) continue;
        char end = *p;
        *p = 0;
        command(c, start);
        if (!end) break;
        start = p + 1;
    }
}

static void notify(core_t *c) {
    pthread_mutex_lock(&c->mu);
    int pending = c->msgs && *c->msgs;
    cb_t cb = c->message;
    pthread_mutex_unlock(&c->mu);
    if (pending && cb) cb(c);
}

/* One data exchange: the first after "start" is at time 0, each later one a DataComm further on,
 * until the stop time (steady mode stops after the first). */
static void step(core_t *c) {
    pthread_mutex_lock(&c->mu);
    int64_t stop = getint(c, "Sumo__StopTime"), dc = getint(c, "Sumo__DataComm");
    int64_t next = c->time + (dc < 1 ? 1 : dc);
    if (!c->first && !c->steady && c->time < stop) settime(c, next < stop ? next : stop);
    c->first = 0;
    int done = c->steady || c->time >= stop;
    cb_t dcb = c->datacomm, fcb = c->finished;
    for (int i = 0; c->tsv && i < c->ntsv; i++) {
        char *v = get(c, c->tsvcols[i]);
        fprintf(c->tsv, "%s%s", i ? "\t" : "", v ? v : "");
        free(v);
    }
    if (c->tsv) fputc('\n', c->tsv);
    if (done) { c->running = 0; emit(c, "530004", "simulation finished", ""); }
    pthread_mutex_unlock(&c->mu);
    if (dcb) dcb(c);
    if (done) { notify(c); if (fcb) fcb(c); }
}

static void *session(void *arg) {
    core_t *c = arg;
    pthread_mutex_lock(&c->mu);
    emit(c, "530049", "model loaded", "");
    pthread_mutex_unlock(&c->mu);
    notify(c);
    pthread_mutex_lock(&c->mu);
    while (!c->quit) {
        if (c->head) {
            cmd_t *cmd = c->head;
            if (!(c->head = cmd->next)) c->tail = NULL;
            run(c, cmd->text);
            pthread_cond_broadcast(&c->cv);
            pthread_mutex_unlock(&c->mu);
            free(cmd->text);
            free(cmd);
            notify(c);
        } else if (c->running) {
            pthread_mutex_unlock(&c->mu);
            step(c);
        } else {
            pthread_cond_wait(&c->cv, &c->mu);
            continue;
        }
        pthread_mutex_lock(&c->mu);
    }
    c->alive = 0;
    c->running = 0;
    pthread_cond_broadcast(&c->cv);
    pthread_mutex_unlock(&c->mu);
    return NULL;
}

/* With no session thread a command runs at once on the caller's thread. So does a blocking
 * command, after the commands sent before it, which it runs there too: its caller never waits on
 * a session thread that is busy in a callback, which may be waiting on that caller. */
static void post(core_t *c, const char *text, int blocking) {
    pthread_mutex_lock(&c->mu);
    if (!c->alive || blocking) {
        while (c->head) {
            cmd_t *cmd = c->head;
            if (!(c->head = cmd->next)) c->tail = NULL;
            run(c, cmd->text);
            free(cmd->text);
            free(cmd);
        }
        char *t = copy(text);
        run(c, t);
        free(t);
        pthread_cond_broadcast(&c->cv);
        pthread_mutex_unlock(&c->mu);
        notify(c);
        return;
    }
    cmd_t *cmd = calloc(1, sizeof *cmd);
    cmd->text = copy(text);
    if (c->tail) c->tail->next = cmd; else c->head = cmd;
    c->tail = cmd;
    pthread_cond_broadcast(&c->cv);
    pthread_mutex_unlock(&c->mu);
}

static void join(core_t *c) {
    pthread_mutex_lock(&c->mu);
    int j = c->joinable && !pthread_equal(pthread_self(), c->thread);
    if (j) c->joinable = 0;
    pthread_mutex_unlock(&c->mu);
    if (j) pthread_join(c->thread, NULL);
}

static void finish(core_t *c) {
    pthread_mutex_lock(&c->mu);
    c->quit = 1;
    c->running = 0;
    pthread_cond_broadcast(&c->cv);
    pthread_mutex_unlock(&c->mu);
    join(c);
}

static void unload(core_t *c) {
    finish(c);
    freevals(c, c->vals);
    freevals(c, c->init);
    while (c->stores) { store_t *s = c->stores; c->stores = s->next; freevals(c, s->vals); free(s->name); free(s); }
    for (int i = 0; i < c->nvars; i++) { free(c->vars[i].name); free(c->vars[i].unit); free(c->vars[i].dim); }
    free(c->vars);
    free(c->names);
    c->vars = NULL; c->vals = c->init = NULL; c->names = NULL;
    c->nvars = c->loaded = c->intact = 0;
}

static void addvar(core_t *c, int type, int pos, const char *name, const char *unit, const char *dim,
                   const char *value) {
    c->vars = realloc(c->vars, (c->nvars + 1) * sizeof *c->vars);
    c->vals = realloc(c->vals, (c->nvars + 1) * sizeof *c->vals);
    var_t *v = &c->vars[c->nvars];
    v->type = type; v->pos = pos; v->name = copy(name); v->unit = copy(unit); v->dim = copy(dim);
    v->own = at(c, type, pos);
    c->vals[c->nvars] = v->own < 0 ? copy(value) : NULL;
    if (v->own < 0) v->own = c->nvars;
    c->nvars++;
}

/* The model file: "SUMOMODEL<TAB>count", then one line per variable
 * "type<TAB>position<TAB>name<TAB>unit<TAB>dimension<TAB>value"; aliases repeat type and position. */
int csumo_model_load(void *h, const char *path) {
    core_t *c = h;
    unload(c);
    FILE *f = fopen(path, "r");
    if (!f) return 1;
    char line[65536];
    int count = -1;
    if (!fgets(line, sizeof line, f) || sscanf(line, "SUMOMODEL\t%d", &count) != 1) { fclose(f); return 2; }
    while (fgets(line, sizeof line, f)) {
        char *field[6], *p = line;
        line[strcspn(line, "\r\n")] = 0;
        for (int i = 0; i < 6; i++) { field[i] = p; p += strcspn(p, "\t"); if (*p && i < 5) *p++ = 0; }
        addvar(c, atoi(field[0]), atoi(field[1]), field[2], field[3], field[4], field[5]);
    }
    fclose(f);
    c->intact = c->nvars == count;
    /* The engine's own clock variables, where the model doesn't declare them. */
    const char *clock[] = {"Sumo__Time", "Sumo__StopTime", "Sumo__DataComm"};
    for (int i = 0; i < 3; i++) {
        if (find(c, clock[i]) >= 0) continue;
        int pos = 0;
        for (int j = 0; j < c->nvars; j++) if (c->vars[j].type == INT && c->vars[j].pos >= pos) pos = c->vars[j].pos + 1;
        addvar(c, INT, pos, clock[i], "ms", "", i == 2 ? "1" : "0");
    }
    c->init = copyvals(c, c->vals);
    size_t len = 1;
    for (int i = 0; i < c->nvars; i++) len += strlen(c->vars[i].name) + 1;
    c->names = calloc(1, len);
    c->time = 0;
    c->loaded = 1;
    return 0;
}

int csumo_model_unload(void *h) {
    core_t *c = h;
    pthread_mutex_lock(&c->mu);
    int loaded = c->loaded;
    pthread_mutex_unlock(&c->mu);
    unload(c);
    return loaded ? 0 : 1;
}

int16_t csumo_model_intact(void *h) { return ((core_t *)h)->intact; }

void *csumo_create(void) {
    core_t *c = calloc(1, sizeof *c);
    pthread_mutex_init(&c->mu, NULL);
    pthread_cond_init(&c->cv, NULL);
    return c;
}

void csumo_destroy(void *h) {
    core_t *c = h;
    unload(c);
    free(c->msgs);
    for (int i = 0; i < 8; i++) free(c->out[i]);
    if (c->tsv) fclose(c->tsv);
    free(c);
}

void csumo_force_quit(void *h) { finish(h); }
void csumo_kill(void *h) { finish(h); }
void csumo_wait_for_finished(void *h) { join(h); }

void csumo_start_core_session(void *h, int16_t separate) {
    core_t *c = h;
    finish(c);
    c->quit = 0;
    c->alive = 1;
    if (separate) c->joinable = !pthread_create(&c->thread, NULL, session, c);
    else { c->thread = pthread_self(); session(c); }
}

void csumo_command_send(void *h, const char *cmd) { post(h, cmd ? cmd : "", 0); }
void csumo_command_send_blocking(void *h, const char *cmd) { post(h, cmd ? cmd : "", 1); }
void csumo_set_initial_mode(void *h, const char *mode) { (void)h; (void)mode; }
void csumo_datacomm_callback_register(void *h, cb_t cb) { ((core_t *)h)->datacomm = cb; }
void csumo_message_callback_register(void *h, cb_t cb) { ((core_t *)h)->message = cb; }
void csumo_datacomm_simulation_finished_register(void *h, cb_t cb) { ((core_t *)h)->finished = cb; }
void csumo_free_array(void *p) { free(p); }

/* The returned text stays valid for the next seven calls. */
char *csumo_messages_get_all(void *h, char delim) {
    core_t *c = h;
    pthread_mutex_lock(&c->mu);
    char *m = c->msgs ? c->msgs : copy("");
    c->msgs = NULL;
    for (char *p = m; (p = strchr(p, '\n'));) *p = delim;
    free(c->out[c->nout]);
    c->out[c->nout] = m;
    c->nout = (c->nout + 1) % 8;
    pthread_mutex_unlock(&c->mu);
    return m;
}

char *csumo_get_variables(void *h, uint8_t delim) {
    core_t *c = h;
    if (!c->names) return empty;
    char *p = c->names;
    for (int i = 0; i < c->nvars; i++) p += sprintf(p, "%s%c", c->vars[i].name, delim);
    return c->names;
}

static int *column(core_t *c, int *n, int pos) {
    int *a = malloc((c->nvars + 1) * sizeof *a);
    for (int i = 0; i < c->nvars; i++) a[i] = pos ? c->vars[i].pos : c->vars[i].type;
    *n = c->nvars;
    return a;
}

int *csumo_get_variables_types(void *h, int *n) { return column(h, n, 0); }
int *csumo_get_variables_positions(void *h, int *n) { return column(h, n, 1); }

char *csumo_var_get(void *h, const char *name) {
    core_t *c = h;
    pthread_mutex_lock(&c->mu);
    char *v = get(c, name ? name : "");
    pthread_mutex_unlock(&c->mu);
    if (v && !*v) { free(v); v = NULL; }
    return v ? v : empty;
}

char *csumo_model_get_variable_info_unit(void *h, const char *name) {
    core_t *c = h;
    for (int i = 0; name && i < c->nvars; i++)
        if (!strcmp(c->vars[i].name, name) && *c->vars[i].unit) return copy(c->vars[i].unit);
    return empty;
}

char *csumo_var_get_dimension_variables(void *h, const char *name, char delim) {
    core_t *c = h;
    (void)delim;
    for (int i = 0; name && i < c->nvars; i++)
        if (!strcmp(c->vars[i].name, name)) return c->vars[i].dim;
    return empty;
}

static double number(core_t *c, int type, int pos, int idx) {
    pthread_mutex_lock(&c->mu);
    int v = at(c, type, pos);
    const char *s = v < 0 ? NULL : element(c->vals[v], idx);
    double d = s ? strtod(s, NULL) : 0;
    pthread_mutex_unlock(&c->mu);
    return d;
}

static int count(const char *s) {
    int n = *s ? 1 : 0;
    while ((s = strchr(s, ';'))) { s++; n++; }
    return n;
}

int csumo_var_get_pvtarray_size(void *h, const char *name) {
    core_t *c = h;
    pthread_mutex_lock(&c->mu);
    int v = find(c, name ? name : ""), n = v < 0 ? 0 : count(c->vals[v]);
    pthread_mutex_unlock(&c->mu);
    return n;
}

int csumo_var_get_pvtarray_size_pos(void *h, int pos) {
    core_t *c = h;
    pthread_mutex_lock(&c->mu);
    int v = at(c, REALARRAY, pos), n = v < 0 ? 0 : count(c->vals[v]);
    pthread_mutex_unlock(&c->mu);
    return n;
}

double csumo_var_get_pvt_pos(void *h, int pos) { return number(h, REAL, pos, 0); }
double csumo_var_get_pvtarray_pos(void *h, int pos, int idx) { return number(h, REALARRAY, pos, idx); }
int64_t csumo_var_get_int_pos(void *h, int pos) { return (int64_t)number(h, INT, pos, 0); }
int64_t csumo_var_get_time_int(void *h) { return ((core_t *)h)->time; }
double csumo_var_get_time_double(void *h) { return (double)((core_t *)h)->time; }

/* Licence: always refused. No file, key, date or setting is read. */
int16_t csumo_license_is_valid(void *h, const char *file) { (void)h; (void)file; return 0; }
char *csumo_license_is_valid_details(void *h) { (void)h; return empty; }
char *csumo_license_machine_identification_code(void *h) { (void)h; return empty; }
char *csumo_license_get_licensetype(void *h) { (void)h; return empty; }
char *csumo_license_get_startdate(void *h) { (void)h; return empty; }
char *csumo_license_get_enddate(void *h) { (void)h; return empty; }
int csumo_license_get_errorcode(void *h) { (void)h; return 2; }
int csumo_license_is_active(void *h) { (void)h; return 1; }
int csumo_license_update_dongle(void *h, const char *file) { (void)h; (void)file; return 1; }
void cguivalidation(int code) { (void)code; }
